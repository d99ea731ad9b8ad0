using System.Data;

namespace Selmetra.Thermography.SmartView.Base.RenderingEngine
{
    /// <summary>
    /// The data set of the engine's table requests: ResultTable holds one row per reported field,
    /// the field's caption and its value.
    /// </summary>
    public class RenderingEngineDataSet : DataSet
    {
        public RenderingEngineDataSet()
        {
            DataSetName = "RenderingEngineDataSet";
            Tables.Add(new ResultTableDataTable());
        }

        public class ResultTableDataTable : DataTable
        {
            public ResultTableDataTable()
                : base("ResultTable")
            {
                Columns.Add("Name", typeof(string));
                Columns.Add("Value", typeof(string));
            }

            public DataRow AddResultTableRow(string name, string value)
            {
                DataRow row = NewRow();
                row[0] = name;
                row[1] = value;
                Rows.Add(row);
                return row;
            }
        }
    }
}
