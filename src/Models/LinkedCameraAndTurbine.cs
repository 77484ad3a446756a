/*
 * Bindable pairing of an intercom station with a camera and a PTZ preset. It is built on
 * MvvmLight's ViewModelBase, so each setter raises PropertyChanged for bound views.
 */
using GalaSoft.MvvmLight;
using Stentofon.AlphaCom.AlphaNet.Messages;
using VxSdkNet;

namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.Models
{
    public class LinkedCameraAndTurbine : ViewModelBase
    {
        private StationState _turbineStation;
        private DataSource _camera;
        private Preset _ptzPreset;

        public StationState TurbineStation
        {
            get
            {
                return _turbineStation;
            }
            set
            {
                _turbineStation = value;
                // The string must match the property name exactly; if the property is renamed
                // without it, bound views stop refreshing.
                RaisePropertyChanged("TurbineStation");
            }
        }
        public DataSource Camera
        {
            get
            {
                return _camera;
            }
            set
            {
                _camera = value;
                RaisePropertyChanged("Camera");
            }
        }

        public Preset PtzPreset
        {
            get
            {
                return _ptzPreset;
            }
            set
            {
                _ptzPreset = value;
                RaisePropertyChanged("PtzPreset");
            }
        }
        /// <summary>
        /// Leaves all three links null.
        /// </summary>
        public LinkedCameraAndTurbine()
        {
        }

        public LinkedCameraAndTurbine(StationState turbineStation, DataSource camera, Preset ptzPreset)
        {
            // Assigns through the properties, so each one raises PropertyChanged even during
            // construction.
            TurbineStation = turbineStation;
            Camera = camera;
            PtzPreset = ptzPreset;
        }
    }
}
