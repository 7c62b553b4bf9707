/*
 * Holds a time series of readings and builds a view of it for one time window. Readings come in
 * through Add, or by replacing ValuesList. PopulateView then scans them in order and fills
 * BoundedValuesList with the readings inside the window. It also records their maximum, minimum,
 * average and count. Finally it fills ViewValuesList with either those readings or a high/low
 * reduction of them. When PopulateView fails, the two result lists keep their earlier contents and
 * the exception message is stored for GetErrMsg.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ACR.JR2K
{
    public class LineInputData : INotifyPropertyChanged
    {
        /// <summary>
        /// Raw readings in the order added. PopulateView needs them in ascending time order,
        /// because it stops scanning at the first reading after the window's end.
        /// </summary>
        ObservableCollection<KeyValuePair<DateTime, double>> zz_ValuesList = new ObservableCollection<KeyValuePair<DateTime, double>>();
        ObservableCollection<KeyValuePair<DateTime, double>> _boundedValuesList = new ObservableCollection<KeyValuePair<DateTime, double>>();
        ObservableCollection<KeyValuePair<DateTime, double>> _viewValuesList = new ObservableCollection<KeyValuePair<DateTime, double>>();
        string _errorMessage = "";

        double _maxVal = double.MinValue;
        double _minVal = double.MaxValue;
        double _aveVal;
        int _viewPoints;

        public LineInputData()
        { }
        public ObservableCollection<KeyValuePair<DateTime, double>> ValuesList
        {
            get { return zz_ValuesList; }
            set { zz_ValuesList = value; }
        }
        public ObservableCollection<KeyValuePair<DateTime, double>> BoundedValuesList
        {
            get { return _boundedValuesList; }
        }
        public ObservableCollection<KeyValuePair<DateTime, double>> ViewValuesList
        {
            get
            {
                return _viewValuesList;
            }
        }

        public void Add(KeyValuePair<DateTime, double> data)
        {
            ValuesList.Add(data);
        }

        public string GetErrMsg
        {
            get { return _errorMessage; }
        }
        // Properties
        public double MaxValue { get => _maxVal; }
        public double MinValue { get => _minVal; }
        public double AveValue { get => _aveVal; }
        public int ViewPoints { get => _viewPoints; }

        /// <summary>
        /// Returns true when the view was built; on an exception it returns false and keeps the
        /// message for GetErrMsg. Both window bounds are inclusive.
        /// </summary>
        public bool PopulateView(DateTime startTime, DateTime endTime, int points2Show)
        {
            bool OK = false;

            try
            {
                ObservableCollection<KeyValuePair<DateTime, double>> Points2View = new ObservableCollection<KeyValuePair<DateTime, double>>();
                ObservableCollection<KeyValuePair<DateTime, double>> BoundedValues = new ObservableCollection<KeyValuePair<DateTime, double>>();

               // These start values make the first reading in the window replace both, so each
               // call's statistics cover only that window.
               _maxVal = double.MinValue;
                 _minVal = double.MaxValue;
                double aveVal = 0;
                // Build bounded points list
                foreach (KeyValuePair<DateTime, double> dt in zz_ValuesList)
                {
                    // Readings before startTime are skipped, and the first one later than endTime
                    // ends the scan.
                    if (dt.Key >= startTime)
                    {
                        if (dt.Key > endTime)
                            break;
                        if (dt.Value > MaxValue)
                        {
                            _maxVal = dt.Value;
                        }
                        if (dt.Value < MinValue)
                        {
                            _minVal = dt.Value;
                        }
                        aveVal += dt.Value;
                        BoundedValues.Add(dt);
                    }
                }
                _viewPoints = BoundedValues.Count;
                // With no reading in the window, MaxValue stays double.MinValue, MinValue stays
                // double.MaxValue and AveValue is 0, as before any reading.
                if (_viewPoints > 0)
                    _aveVal = aveVal / _viewPoints;
                else
                    _aveVal = 0;
                // A window holding no more readings than points2Show is shown unreduced; for
                // example, 8 readings with points2Show 10 go straight to the view.
                if (_viewPoints <= points2Show)
                {
                    Points2View = BoundedValues;
                }
                else
                {
                    // Build presentation (view points) list
                    DateTime timeCounter = BoundedValues[0].Key;
                    // The window's span is split into points2Show equal intervals, and the Ticks
                    // division truncates. For example, readings spanning 100 s with points2Show 10
                    // give 10 s intervals, a 5 s halfSample and a first boundary at the start plus
                    // 10 s.
                    TimeSpan sampleInterval = BoundedValues[_viewPoints - 1].Key - timeCounter;
                    sampleInterval = new TimeSpan(sampleInterval.Ticks / (points2Show));
                    TimeSpan halfSample = new TimeSpan(sampleInterval.Ticks / 2);
                    DateTime nextTime = timeCounter.Add(sampleInterval);

                    double highValue = double.MinValue;
                    double lowValue = double.MaxValue;

                    // Every reading feeds the running high and low, including the one that reaches
                    // a boundary. Readings after the last boundary reached add nothing to the
                    // view.
                    foreach (KeyValuePair<DateTime, double> dt in BoundedValues)
                    {
                        if (dt.Value > highValue) highValue = dt.Value;
                        if (dt.Value < lowValue) lowValue = dt.Value;
                        if (dt.Key >= nextTime)      // if greater than sample point
                        {
                            // Each interval yields its high, stamped half an interval before the
                            // reading that closed it. In the 10 s example, a reading at start plus
                            // 10.2 s produces points at start plus 5.2 s.
                            Points2View.Add(new KeyValuePair<DateTime, double>(dt.Key.Subtract(halfSample), highValue));
                            // When high and low are equal, only one point is added instead of two
                            // identical ones.
                            if (highValue != lowValue)
                                Points2View.Add(new KeyValuePair<DateTime, double>(dt.Key.Subtract(halfSample), lowValue));
                            highValue = double.MinValue;
                            lowValue = double.MaxValue; 
                            // The boundary moves one interval per crossing, not up to the
                            // reading's time. After a gap spanning several intervals, the next
                            // readings each cross a boundary until it catches up.
                            nextTime = nextTime.Add(sampleInterval);  // modulo sample interval
                        }
                        // ignore anything less than sample interval
                    }
                }

                // The fields are pointed at new collections rather than cleared and refilled. A
                // reference taken earlier from BoundedValuesList or ViewValuesList therefore keeps
                // the old contents.
                _boundedValuesList = BoundedValues;
                _viewValuesList = Points2View;
                OK = true;
            }
            catch (Exception ex)
            {
                _errorMessage = ex.Message;
            }
            return OK;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the named property when at least one handler is attached.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
