/*
 * Schedule for one program, identified by ID under one getter parameter. It keeps the program's
 * state in a single InstanceParam and hands registration to the base InstanceDataUpdate. It is
 * complete once that InstanceParam is marked completed, after which Update only clears finished
 * results and returns true.
 */
using System;
using DorteRa.Core.Radio;

namespace DorteRa.Scheduler
{
	/// <summary>
	/// 番組IDで指定した1つの番組の予約
	/// </summary>
	public class RadioProgramSchedule : BaseRadioProgramSchedule
	{
		/// <summary>
		/// 予約対象の番組の情報
		/// </summary>
		private InstanceParam _instanceData;

		public string ProgramID
		{
			get { return _instanceData.ProgramID; }
		}

		public string GeterParam
		{
			get { return _instanceData.GeterParam; }
		}

		public RadioProgramSchedule(string programID, IRadioProgramGeterCashable geter, string geterParam)
			: this(programID, geter, geterParam, false)
		{
		}

		public RadioProgramSchedule(string programID, IRadioProgramGeterCashable geter, string geterParam, bool completeed)
			: base(geter)
		{
			if (String.IsNullOrEmpty(programID))
			{
				throw new ArgumentNullException("programID");
			}
			// Passing completeed as true creates the schedule already completed, so Update returns
			// true without doing a lookup.
			_instanceData = new InstanceParam(programID, geterParam, completeed);
		}

		public override bool Completed
		{
			get { return _instanceData._completed; }
		}

		public override void Update(RegisterSchedule reg)
		{
			Update(reg, false);
		}

		public override void ForceUpdate(RegisterSchedule reg)
		{
			//更新間隔を無視して強制更新
			_instanceData._lastCheck = DateTime.MinValue;
			// Clearing the last-check time and the cached program makes the next
			// InstanceDataUpdate look the program up again.
			_instanceData._program = null;
			Update(reg, false);
		}

		public bool Update(RegisterSchedule reg, bool sync)
		{
			RemoveCompleteResult();
			ClearCompletedInstance(reg);
			if (_instanceData._completed)
			{
				return true;
			}
			return InstanceDataUpdate(reg, _instanceData, sync);
		}
	}
}
