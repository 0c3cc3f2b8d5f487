/*
 * Sets up radiko stations. GetStation opens the radiko update dialog, passing the spinner value as
 * a time offset in seconds, and may record the first returned station as the shared local station
 * ID that the simulcast page reads later. CreateStation keeps the station ID and binds it to the
 * radiko program source, switching TBS to its own source. The NHK page comes next.
 */
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;

using System.Windows.Forms;

using DorteRa.Core.Radio;

namespace radika
{
    public class InitializeWizard_UpdateStation_Page_Radiko : InitializeWizard_UpdateStation_Page
    {
        public InitializeWizard_UpdateStation_Page_Radiko(MySettings settings, RadikaApp app)
            : base(settings, app)
        {
            Title = "ラジコの設定";
            numericUpDown1.IsEnabled = true;
        }

        protected override Staion[] DefaultStation
        {
            get 
            {
                return RadikoTunerDevicePlugin.DefaultStation.Select(x => new Staion(x)).ToArray();
            }
        }

        protected override RadikaStation CreateStation(Staion station)
        {
            var rstation = new RadikaStation(station.Name, station.ID);
            rstation.Station.GeterPluginID = typeof(RadikoProgramGeterPlugin).GUID;
            // Option packs the ID and the area with a comma; for example ID "ABC" and area "X"
            // give "ABC,X".
            rstation.Station.Option = rstation.ID + "," + station.Area;
            if (rstation.ID == "TBS")
                rstation.Station.GeterPluginID = typeof(TBSProgramGeterPlugin).GUID;
            return rstation;
        }

        protected override void OnNextPage()
        {
            Next(new InitializeWizard_UpdateStation_Page_NHK(_settings, _app) { NextPage = base.NextPage });
        }

        protected override Staion[] GetStation()
        {
            int offsetSec = decimal.ToInt32(numericUpDown1.Value);
            // Taken before the dialog can change offsetSec, so only a zero or negative starting
            // offset lets this page set the local station.
            var lacal = offsetSec <= 0;
            var stations = new List<RadikoStation>();
            if (RadikoTunerDevicePlugin.ShowStationUpdateDialog(this.GetIWin32Window(), stations, ref offsetSec) != DialogResult.OK)
            {
                throw new DorteRa.Core.CheckedException("キャンセルされました。");
            }
            // The shared ID is set only while it is still null, so a later visit keeps the first
            // value. A positive offset leaves it null for the simulcast page to fill in.
            if (InitializeWizard_UpdateStation_Page._localStationsID == null && stations.Count > 0)
            {
                if (lacal)
                {
                    InitializeWizard_UpdateStation_Page._localStationsID = stations[0].ID;
                }
            }
            numericUpDown1.Value = offsetSec;

            return stations.Select(x => new Staion(x)).ToArray();
        }
    }
}
