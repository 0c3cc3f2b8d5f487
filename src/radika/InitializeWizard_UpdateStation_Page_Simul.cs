/*
 * Sets up simulcast stations, which start disabled both in the default list and after the update
 * dialog. CreateStation gives each station no ID and an empty program-source GUID, and registers
 * it with every simulcast tuner plugin. Leaving the page ends this chain of station pages. If no
 * local station ID has been stored yet, it tries once more through the radiko dialog, then opens
 * the IE check page with whatever ID it has, possibly null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Forms;

namespace radika
{
    public class InitializeWizard_UpdateStation_Page_Simul : InitializeWizard_UpdateStation_Page
    {
        public InitializeWizard_UpdateStation_Page_Simul(MySettings settings, RadikaApp app)
            : base(settings, app)
        {
            Title = "サイマルラジオの設定";
            numericUpDown1.IsEnabled = false;
        }

        protected override Staion[] DefaultStation
        {
            get 
            {
                return SimulRadioTunerDevicePlugin.DefaultSimulStation.Select(x =>
                {
                    return new Staion(x) { Enabled = false };
                }).ToArray();
            }
        }

        protected override RadikaStation CreateStation(Staion station)
        {
            var rstation = new RadikaStation(station.Name, null);
            rstation.Station.GeterPluginID = Guid.Empty;
            var plugins = GetTunerDevicePlugins();
            foreach (var plugin in plugins.OfType<SimulRadioTunerDevicePlugin>())
            {
                plugin.AddNewStation(station.Name, station.ID);
            }
            return rstation;
        }

        protected override void OnNextPage()
        {
            // Without NextPage set, no IE check page is built and the plain Next() is used.
            if (!NextPage)
            {
                Next();
                return;
            }
            if (_localStationsID == null)
            {
                int sec = 0;
                var stations = new List<RadikoStation>();
                // A CheckedException from the dialog is swallowed so the wizard still advances
                // with _localStationsID left null; a non-OK result also leaves it null.
                try
                {
                    if (RadikoTunerDevicePlugin.ShowStationUpdateDialog(this.GetIWin32Window(), stations, ref sec) == DialogResult.OK)
                    {
                        if (stations != null && stations.Count > 0)
                        {
                            _localStationsID = stations[0].ID;
                        }
                    }
                }
                catch (DorteRa.Core.CheckedException) { }
            }
            Next(new InitializeWizard_IECheck_Page(_settings, _app, _localStationsID));
        }

        protected override Staion[] GetStation()
        {
            var stations = new List<RadioStation>();
            if (System.Windows.Forms.DialogResult.OK != SimulRadioTunerDevicePlugin.ShowStationUpdateDialog(this.GetIWin32Window(), stations))
            {
                throw new DorteRa.Core.CheckedException("キャンセルされました。");
            }
            return stations.Select(x =>
            {
                return new Staion(x) { Enabled = false };
            }).ToArray();
        }
    }
}
