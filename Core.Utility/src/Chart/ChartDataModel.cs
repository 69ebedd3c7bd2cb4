/*
 * Holds one chart point: an X timestamp, the Y value the series plots, a rounded copy of the
 * unscaled reading, and a unit label that defaults to "MP" unless a caller overrides it.
 */
using System;
namespace Core.Utility.Chart
{
    public class ChartDataModel
    {
        private DateTime _xValues;
        private float _yValues;
        private float _originalyValues;
        private string _unit = "MP";

        public ChartDataModel()
        {
            _xValues = DateTimeTool.GetLocalDateTime();
        }

        public DateTime XValue { get { return _xValues; } set { _xValues = value; } }
        public float YValue { get { return _yValues; } set { _yValues = value; } }
        public float OriginalYValue { get { return _originalyValues; } set { _originalyValues = value; } }
        public string Unit { get { return _unit; } set { _unit = value; } }
    }
}
