namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>
    /// A bool that can also be unknown (Null), for cached answers that have not been worked out yet.
    /// Reading a Null value as bool gives false.
    /// </summary>
    public struct TriBool
    {
        private readonly sbyte value; // 0 null, 1 true, -1 false

        private TriBool(sbyte value)
        {
            this.value = value;
        }

        public static readonly TriBool Null = new TriBool(0);
        public static readonly TriBool True = new TriBool(1);
        public static readonly TriBool False = new TriBool(-1);

        public bool IsNull { get { return value == 0; } }

        public static implicit operator bool(TriBool b)
        {
            return b.value > 0;
        }

        public static implicit operator TriBool(bool b)
        {
            return b ? True : False;
        }

        public override string ToString()
        {
            return IsNull ? "Null" : (value > 0).ToString();
        }
    }
}
