/*
 * Sets up the stations for the 復興ラジコ wizard page, using either the built-in DefaultHukkouStation
 * list or the stations the user picks in the station update dialog. Each chosen station becomes a
 * RadikaStation with an empty getter plug-in ID, and its name and ID are registered with every
 * HukkouRadikoTunerDevicePlugin.
 */
namespace radika
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    using DorteRa.Core;

    public class InitializeWizard_UpdateStation_Page_HukkouRadiko : InitializeWizard_UpdateStation_Page
    {
        #region Constructors and Destructors

        public InitializeWizard_UpdateStation_Page_HukkouRadiko(MySettings settings, RadikaApp app) : base(settings, app)
        {
            this.Title = "復興ラジコの設定";
            this.numericUpDown1.IsEnabled = false;
        }

        #endregion

        #region Methods

        protected override Staion[] DefaultStation
        {
            get
            {
                return RadikoStation.DefaultHukkouStation.Select(x => new Staion(x)).ToArray();
            }
        }

        protected override RadikaStation CreateStation(Staion station)
        {
            var newStation = new RadikaStation(station.Name, null);
            newStation.Station.GeterPluginID = System.Guid.Empty;

            var plugins = GetTunerDevicePlugins();

            // The station ID is kept by the tuner plug-ins rather than on the new RadikaStation.
            foreach (var plugin in plugins.OfType<HukkouRadikoTunerDevicePlugin>())
            {
                plugin.AddNewStation(station.Name, station.ID);
            }

            return newStation;
        }

        protected override void OnNextPage()
        {
            // Passing NextPage on lets the wizard continue past the NHK page.
            this.Next(new InitializeWizard_UpdateStation_Page_NHK(this._settings, this._app) {NextPage = this.NextPage});
        }

        protected override Staion[] GetStation()
        {
            // Passed by ref with a start value of 13, but its value after the dialog returns is
            // not used.
            var nUD2 = 13;
            var oks = new List<RadikoStation>();

            // Any result other than OK throws, so no station list is returned.
            if (System.Windows.Forms.DialogResult.OK != RadikaForm.ShowStationUpdateDialog(this.GetIWin32Window(), oks, true, ref nUD2))
            {
                throw new CheckedException("キャンセルされました。");
            }

            return oks.Select(x => new Staion(x)).ToArray();
        }

        #endregion
    }
}
