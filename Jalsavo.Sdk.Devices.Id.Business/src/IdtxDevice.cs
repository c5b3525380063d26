/*
 * Describes one device as a serializable record: serial number and type, integration and dark
 * values, pixel scale, crop and measurement-area arrays, jagged region-of-interest tables,
 * correction points, a calibration date string and pass/fail criteria. LinearizationPoint is a
 * separate string-valued row that raises PropertyChanged whenever one of its three properties
 * changes, so bound views can refresh.
 */
using System;
using System.ComponentModel;

namespace Jalsavo.Sdk.Devices.Id.Business
{
    [Serializable]
    public class IdtxDevice
    {
        public string SerialNumber { get; set; }

        public string DeviceType { get; set; }

        public int IntegrationTime { get; set; }

        public int DarkValue { get; set; }

        public double PixelsPerMm { get; set; }

        public int[] ImageCropData { get; set; }

        public double[] MeasurementAreaSizeData { get; set; }

        public int[][] RoiLocations { get; set; }

        public int[][] TransmissionRoiLocations { get; set; }

        public double[][] AstmCorrectionPoints { get; set; }

        public bool LegacyCalibrationEnabled { get; set; }

        public string CalibrationDate { get; set; }

        public PassFailCriteria[] PassFailCriteria { get; set; }
    }

    public class LinearizationPoint : INotifyPropertyChanged
    {
        private string _point;
        public string Point
        {
            get { return _point;}
            set
            {
                // String == compares by value, so assigning the current text again raises no
                // event.
                if (_point == value) return;
                _point = value;
                // This literal must be edited by hand if the property is renamed, unlike the
                // nameof calls below.
                RaisePropertyChanged("Point");
            }
        }

        private string _astmValue;
        public string AstmValue
        {
            get { return _astmValue; }
            set
            {
                if (_astmValue == value) return;
                _astmValue = value;
                RaisePropertyChanged(nameof(AstmValue));
            }
        }

        private string _rawIdValue;
        public string RawIdValue
        {
            get { return _rawIdValue; }
            set
            {
                if (_rawIdValue == value) return;
                _rawIdValue = value;
                RaisePropertyChanged(nameof(RawIdValue));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propName)
        {
            // Copying the delegate first means an unsubscribe from another thread between the null
            // check and the call cannot leave a null to invoke.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propName));
        }
    }
}
