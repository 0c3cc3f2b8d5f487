/*
 * Abstract base for schedule plugins: subclasses supply the name, description, GUID, editing UI
 * and the factory that turns parameters into a schedule, while the base owns the parameter
 * collection. ParamText converts that collection to and from text through PluginSetting under the
 * "ScheduleSetting" section. The parameterless CreateSchedule passes the subclass factory the
 * collection parsed back from that text, not Param itself.
 */
using System;
using System.Collections.Specialized;
using System.Windows.Forms;
using DorteRa.Core;

namespace DorteRa.Scheduler
{
	/// <summary>
	/// プラグインの基底クラス
	/// </summary>
	public abstract class BaseSchedulePlugin : ISchedulePlugin
	{
		/// <summary>
		/// プラグインのパラメータ
		/// </summary>
		private NameValueCollection _param = new NameValueCollection();

		#region ISchedulePlugin メンバ

		public abstract string Name { get; }
		public abstract string Description { get; }
		public abstract Guid Guid { get; }
		public abstract DialogResult ShowEditParamDialog(IWin32Window parent);
		public abstract Form CreatePropertyPage(Control parent);
		public NameValueCollection Param { get { return _param; } }
		public string ParamText 
		{ 
			get { return PluginSetting.ParamToParamText("ScheduleSetting", Param); }
			// The setter swaps in a new collection object, so a reference to Param taken earlier
			// does not see values set later.
			set { _param = PluginSetting.ParamTextToParam(value); } 
		}
		public abstract ISchedule_Serializable CreateSchedule(NameValueCollection param);

		/// <summary>
		/// 現在のParamからインスタンスを獲得する
		/// </summary>
		/// <returns></returns>
		public ISchedule_Serializable CreateSchedule()
		{
			return CreateSchedule(PluginSetting.ParamTextToParam(ParamText));
		}

		#endregion
	}
}
