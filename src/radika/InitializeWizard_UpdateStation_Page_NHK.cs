/*
 * Sets up NHK stations without asking the user: GetStation just returns the built-in NHK list.
 * CreateStation turns each chosen entry into a RadikaStation bound to the NHK XML program source,
 * and also registers it with every NHK tuner plugin. Leaving the page always opens the simulcast
 * page next, carrying this page's NextPage flag along.
 */
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using DorteRa.Core.Radio;

namespace radika
{
    public class InitializeWizard_UpdateStation_Page_NHK : InitializeWizard_UpdateStation_Page
    {
        public InitializeWizard_UpdateStation_Page_NHK(MySettings settings, RadikaApp app)
            : base(settings, app)
        {
            Title = "NHKサイマルの設定";
            // The offset spinner is disabled because GetStation on this page opens no dialog that
            // would read it.
            numericUpDown1.IsEnabled = false;
        }

        protected override Staion[] DefaultStation
        {
            get
            {
                return BaseNHKTunerDevicePlugin.DefaultNHKStation.Select(x => new Staion(x)).ToArray();
            }
        }

        protected override RadikaStation CreateStation(Staion station)
        {
            var rstation = new RadikaStation(station.Name, null);
            rstation.Station.GeterPluginID = typeof(NHKXMLProgramGeterPlugin).GUID;
            // Maps the station ID to the program option; for example "R2" gives "netr2", while any
            // other ID leaves Option unset.
            switch (station.ID)
            {
                case "R1":
                    rstation.Station.Option = "netr1";
                    break;
                case "R2":
                    rstation.Station.Option = "netr2";
                    break;
                case "FM":
                    rstation.Station.Option = "netfm";
                    break;
            }
            var plugins = GetTunerDevicePlugins();
            // Each call registers the station with every NHK tuner plugin, in addition to building
            // the returned object.
            foreach (var plugin in plugins.OfType<BaseNHKTunerDevicePlugin>())
            {
                plugin.AddNewStation(station.Name, station.ID);
            }
            return rstation;
        }

        protected override void OnNextPage()
        {
            Next(new InitializeWizard_UpdateStation_Page_Simul(_settings, _app) { NextPage = base.NextPage });
        }

        protected override Staion[] GetStation()
        {
            return DefaultStation;
        }
    }
}
