/*
 * View model for a coordinate-entry panel holding a kingdom number and X/Y map positions. X/Y
 * start at the rounded map point under the center of the active game camera's screen. Every
 * property change refreshes the go-to command and raises CantGotoCoordinate so bindings can
 * disable controls. Moving is allowed only with a camera director, a current MapPresenter, and X/Y
 * inside the combat map extents. Kingdom is stored and announced but not used by the check or the
 * move.
 */
using UnityEngine;
using GameShared.Map;
using Turbine;
using Turbine.ComponentModel;

namespace GameClient
{
    public class CoordinateSearch : NotificationObject
    {
        GameCameraDirector cameraDirector;
        protected int kingdom;
        protected int xMapPosition;
        protected int yMapPosition;

        protected ICommand gotoCoordinateCommand;
        private Vector2 cameraMid;

        public CoordinateSearch()
        {
            // Without an active GameCameraDirector, construction stops with both positions at 0,
            // and CanGotoCoordinate will return false for this instance.
            this.cameraDirector = CameraCollectionService.Current.GetActiveCamera<GameCameraDirector>();
            if (null == this.cameraDirector)
            {
                return;
            }

            UpdateCoordinates();
        }

        private void UpdateCoordinates()
        {
            // Integer division: a 1920x1080 camera gives (960, 540). An odd width such as 1921
            // also gives 960.
            this.cameraMid = new Vector2(cameraDirector.PixelWidth / 2, cameraDirector.PixelHeight / 2);
            Vector3 mapCenter = CameraDirectorUtils.ProjectScreenToWorldPoint(cameraDirector.ActiveCamera, this.cameraMid);

            // World x becomes map X and world z becomes map Y. Example: a center at (12.3, 0,
            // 40.7) gives X 12 and Y 41.
            this.XMapPosition = (int)Mathf.Round( mapCenter.x );
            this.YMapPosition = (int)Mathf.Round( mapCenter.z );
        }

        public int Kingdom
        {
            get { return this.kingdom; }
            set
            {
                // SetProperty returns true only on a real change. Only then is the command's
                // can-execute state refreshed and the inverse flag announced.
                if (this.SetProperty(ref this.kingdom, value))
                {
                    this.gotoCoordinateCommand.SafeUpdate();
                    this.RaisePropertyChanged("CantGotoCoordinate");
                }
            }
        }

        public int XMapPosition
        {
            get { return this.xMapPosition; }
            set
            {
                if (this.SetProperty(ref xMapPosition, value))
                {
                    this.gotoCoordinateCommand.SafeUpdate();
                    this.RaisePropertyChanged("CantGotoCoordinate");
                }
            }
        }

        public int YMapPosition
        {
            get { return this.yMapPosition; }
            set
            {
                if (this.SetProperty(ref this.yMapPosition, value))
                {
                    this.gotoCoordinateCommand.SafeUpdate();
                    this.RaisePropertyChanged("CantGotoCoordinate");
                }
            }
        }

        public ICommand GotoCoordinateCommand
        {
            get
            {
                if (null == this.gotoCoordinateCommand)
                {
                    // Created lazily on first read. Every later read returns this same instance.
                    this.gotoCoordinateCommand = new RelayCommand(
                        arg => this.GotoCoordinate(),
                        arg => this.CanGotoCoordinate()
                        );
                }

                return this.gotoCoordinateCommand;
            }
        }

        public void GotoCoordinate()
        {
            // Repeated here because the public method can be called without going through the
            // command.
            if (!CanGotoCoordinate())
            {
                return;
            }

            if (null == this.cameraDirector)
            {
                return;
            }

            // Map Y goes back into world z with ground height 0, the inverse of the mapping in
            // UpdateCoordinates.
            cameraDirector.TranslationControl.MoveTo(new Vector3(xMapPosition, 0.0f, yMapPosition));
        }

        /// <summary>
        /// Inverse of CanGotoCoordinate, for bindings that disable a control when true.
        /// </summary>
        public bool CantGotoCoordinate
        {
            get { return !CanGotoCoordinate(); }
        }

        public bool CanGotoCoordinate()
        {
            if (null == this.cameraDirector)
            {
                return false;
            }

            // make sure we are actually on the map already, otherwise we can't go anywhere (eg. we are on login screen or something)
            if (global::MapPresenter.Current == null)
            {
                return false;
            }

            // need to currently be on the map in order to go to a location on it
            CombatMapModel mapModel = ServiceProvider.Current.GetRequiredService<CombatMapModel>();

            // Bounds are inclusive on both ends. With Min.x 0 and Max.x 100, X 100 passes and X
            // 101 fails.
            MapRect mapBounds = mapModel.MapExtents;
            // check the bounds
            if (xMapPosition < mapBounds.Min.x || xMapPosition > mapBounds.Max.x) return false;
            if (yMapPosition < mapBounds.Min.y || yMapPosition > mapBounds.Max.y) return false;

            // all good
            return true;
        }
    }
}
