namespace Selmetra.Thermography.GigE
{
    using System;
    using System.Collections.Generic;

    // The access halves of the feature nodes. A node keeps the last value read from or written to
    // the device; limits, increments and lengths are enforced here.

    public partial class BooleanNode
    {
        private bool _value;

        public bool GetValue() => _value;
        public void SetValue(bool value) => _value = value;
    }

    public partial class CommandNode
    {
        private bool _done = true;

        public void Execute()
        {
            _done = false;
            if (pValue != null)
                pValue.Value = CommandValue;
            _done = true;
        }

        public bool IsDone() => _done;
    }

    public partial class EnumerationNode
    {
        private long _intValue;

        public string GetStringValue()
        {
            foreach (EnumEntry entry in EnumList ?? new List<EnumEntry>())
            {
                if (entry.Value == _intValue)
                    return entry.Name;
            }
            return null;
        }

        public void SetStringValue(string value)
        {
            foreach (EnumEntry entry in EnumList ?? new List<EnumEntry>())
            {
                if (entry.Name == value)
                {
                    SetIntValue(entry.Value);
                    return;
                }
            }
            throw new ArgumentException("No enumeration entry named " + value);
        }

        public long GetIntValue() => _intValue;

        public void SetIntValue(long value)
        {
            _intValue = value;
            if (pValue != null)
                pValue.Value = value;
        }
    }

    public partial class FloatRegNode
    {
        private double _value;
        private double _min = double.MinValue;
        private double _max = double.MaxValue;
        private long _inc;

        public long GetInc() => _inc;
        public bool HasInc() => _inc != 0;
        public double GetMax() => _max;
        public double GetMin() => _min;
        public string GetUnit() => "";
        public void ImposeMax(long max) => _max = Math.Min(_max, max);
        public void ImposeMin(long min) => _min = Math.Max(_min, min);
        public double GetValue() => _value;

        public void SetValue(double value)
        {
            if (value < _min || value > _max)
                throw new ArgumentOutOfRangeException(nameof(value));
            _value = value;
        }
    }

    public partial class IntegerNode
    {
        private long _value;
        private long _min = long.MinValue;
        private long _max = long.MaxValue;
        private long _inc = 1;

        public long GetValue() => _value;

        public void SetValue(long value)
        {
            if (value < _min || value > _max || (value - _min) % _inc != 0)
                throw new ArgumentOutOfRangeException(nameof(value));
            _value = value;
        }

        public long GetInc() => _inc;
        public long GetMax() => _max;
        public long GetMin() => _min;
        public string GetUnit() => "";
        public void ImposeMax(long max) => _max = Math.Min(_max, max);
        public void ImposeMin(long min) => _min = Math.Max(_min, min);
    }

    public partial class IntRegNode
    {
        public long Value;
    }

    public partial class RegisterNode
    {
        private byte[] _data;

        public void Get(byte[] pBuffer, long Length)
        {
            _data = _data ?? new byte[this.Length];
            Array.Copy(_data, pBuffer, Math.Min(Length, _data.Length));
        }

        public void Set(byte[] pBuffer, long Length)
        {
            _data = _data ?? new byte[this.Length];
            Array.Copy(pBuffer, _data, Math.Min(Length, _data.Length));
        }

        public long GetAddress() => Address;
        public long GetLength() => Length;
    }

    public partial class StringRegNode
    {
        private string _value = "";

        public string GetValue() => _value;

        public void SetValue(string value)
        {
            if (value != null && value.Length > Length)
                throw new ArgumentException("The string is longer than the register");
            _value = value ?? "";
        }

        public long GetMaxLenght() => Length;
    }

    /// <summary>
    /// A device address space kept in memory, in blocks of the written sizes.
    /// </summary>
    public partial class Port
    {
        private readonly Dictionary<long, byte> _memory = new Dictionary<long, byte>();

        public void Read(byte[] pBuffer, long Address, long Length)
        {
            for (long i = 0; i < Length; i++)
                pBuffer[i] = _memory.TryGetValue(Address + i, out byte b) ? b : (byte)0;
        }

        public void Write(byte[] pBuffer, long Address, long Length)
        {
            for (long i = 0; i < Length; i++)
                _memory[Address + i] = pBuffer[i];
        }
    }

    public interface IConverterNode { }
    public interface IEnumEntry { }
    public interface IStructRegNode { }
    public interface IFormulaNode { }
    public interface IIntRegNode { }
    public interface IIntSwissKnifeNode { }
    public interface IMaskedIntRegNode { }
    public interface ISwissKnifeNode { }
}
