/*
 * Device record kept in protobuf-net fields 1 to 14, plus in-memory flags and times that are not
 * serialized. SetPeriod, SetDeviceNo and SetDeviceType return false when the value is unchanged;
 * otherwise they refresh Timestamp to the current local time in ticks. The discharge methods step
 * DeviceState through a small state machine under a per-instance lock. They then persist the
 * result through the server's info repository outside that lock. ChangeDeviceStateLock exposes the
 * same lock to callers that need to coordinate with these methods.
 */
using NLog;
using ProtoBuf;
using System;
using System.Text;
using Pelbenix.Bms.ServerLayer;

namespace Pelbenix.Bms.Domain
{
	[ProtoContract]
	public class DeviceInfo
	{
		private static readonly Logger log = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Guards only the state switch in the discharge methods; SetDeviceState and
		/// HideSetDeviceState do not take it themselves.
		/// </summary>
		private readonly object _changeDeviceStateLock = new object();

		[ProtoMember( 1 )]
		public Guid Id { get; set; }

		[ProtoMember( 2 )]
		public DeviceType DeviceType { get; set; }

		[ProtoMember( 3 )]
		public string LinkInfo { get; set; }

		[ProtoMember( 4 )]
		public int NumOfUnit { get; set; }

		[ProtoMember( 5 )]
		public int NumOfCells { get; set; }

		[ProtoMember( 6 )]
		public int Period { get; set; }

		[ProtoMember( 7 )]
		public MonitorState MonitorState { get; set; }

		[ProtoMember( 8 )]
		public DeviceState DeviceState { get; set; }

		[ProtoMember( 9 )]
		public long Timestamp { get; set; }

		[ProtoMember( 10 )]
		public Guid BankId { get; set; }

		[ProtoMember( 11 )]
		public long LastMeasuringResistanceTimeStamp { get; set; }

		[ProtoMember( 12 )]
		public int DeviceNo { get; set; }

		[ProtoMember( 13 )]
		public bool ConnectSn { get; set; }

		[ProtoMember( 14 )]
		public int PeriodBeforeDis { get; set; }

		public DateTime LastDischargeKeyTime { get; set; }

		public Guid LastDischargeId { get; set; }

		//IPQMS에서 방전을 해제하려 하는지?
		public bool IsIpqmsDisReleased { get; set; }

		public bool IsNotAcceptedMeasuredData { get; set; }

		public bool IsNotRegisted { get; set; }

		public DateTime Time
		{
			get
			{
				return new DateTime( Timestamp );
			}

			set
			{
				Timestamp = value.Ticks;
			}
		}

		private int? lastMeasuringResistanceKeyValue;

		public int? LastMeasuringResistanceKeyValue
		{
			set
			{
				// A repeated value, null or 0 is ignored, so only a new nonzero key restamps
				// LastMeasuringResistanceTime with DateTime.Now. E.g. 5 followed by 5 or 0 leaves
				// the time alone, while 5 followed by 6 restamps it. The property has no getter.
				if( lastMeasuringResistanceKeyValue == value )
					return;

				if( value == null || value == 0 )
					return;

				lastMeasuringResistanceKeyValue = value;

				LastMeasuringResistanceTime = DateTime.Now;
			}
		}

		public DateTime LastMeasuringResistanceTime
		{
			get
			{
				// Reads and writes the serialized ticks in LastMeasuringResistanceTimeStamp.
				return new DateTime( LastMeasuringResistanceTimeStamp );
			}

			set
			{
				LastMeasuringResistanceTimeStamp = value.Ticks;
			}
		}

		//BQMS v2 - 운휴전지 정보를 받은 시점
		public DateTime BqmsV2DeveceInfoReceiveTime { get; set; }

        public DateTime? BqmsRestSendTime { get; set; }

		public void UpdateTime()
		{
			Timestamp = DateTime.Now.Ticks;
		}

		public bool UseRipple
		{
			get
			{
				// True for exactly one DeviceType.
				return DeviceType == DeviceType.BMS3G_SNMP_Ripple;
			}
		}

		/// <summary>
		/// Does nothing when the state is unchanged; otherwise logs the transition and refreshes
		/// Timestamp. It does not persist anything.
		/// </summary>
		public void SetDeviceState( DeviceState state )
		{
			if( DeviceState == state )
				return;
			log.Info( "상태 변경 {0} => {1}", DeviceState, state );
			DeviceState = state;
			UpdateTime();
		}

		/// <summary>
		/// Makes the same change as SetDeviceState but leaves Timestamp untouched.
		/// </summary>
		public void HideSetDeviceState( DeviceState state )
		{
			if( DeviceState == state )
				return;
			log.Info( "hide상태 변경 {0} => {1}", DeviceState, state );
			DeviceState = state;
		}

		public bool IsDischarging
		{
			get
			{
				return DeviceState == DeviceState.DISCHARGE_MODE || DeviceState == DeviceState.DISCHARGE_MEASURING_RESISTANCE;
			}
		}

		/// <summary>
		/// NORMAL or MEASURING_RESISTANCE moves to DISCHARGE_MODE, and DISCHARGE_MODE moves on to
		/// DISCHARGE_MEASURING_RESISTANCE. Any other state returns false without touching the
		/// repository.
		/// </summary>
		public bool DischargingStart()
		{
			lock( _changeDeviceStateLock ) {
				switch( DeviceState ) {
					case DeviceState.NORMAL:
						SetDeviceState( DeviceState.DISCHARGE_MODE );
						break;

					case DeviceState.MEASURING_RESISTANCE:
						SetDeviceState( DeviceState.DISCHARGE_MODE );
						break;

					case DeviceState.DISCHARGE_MODE:
						SetDeviceState( DeviceState.DISCHARGE_MEASURING_RESISTANCE );
						break;

					default:
						return false;
				}
			}

			// Persists the new state only after a successful transition, once the lock is
			// released.
			ServerContext.Instance.RepositoryContainer.InfoRepository.UpdateDisChargeMode( this );
			return true;
		}

		/// <summary>
		/// Same transitions as DischargingStart, except that STOP is also accepted and moves to
		/// DISCHARGE_MODE.
		/// </summary>
		public bool DischargingStartSnmp()
		{
			lock( _changeDeviceStateLock ) {
				switch( DeviceState ) {
					case DeviceState.NORMAL:
						SetDeviceState( DeviceState.DISCHARGE_MODE );
						break;

					case DeviceState.STOP:
						SetDeviceState( DeviceState.DISCHARGE_MODE );
						break;

					case DeviceState.MEASURING_RESISTANCE:
						SetDeviceState( DeviceState.DISCHARGE_MODE );
						break;

					case DeviceState.DISCHARGE_MODE:
						SetDeviceState( DeviceState.DISCHARGE_MEASURING_RESISTANCE );
						break;

					default:
						return false;
				}
			}

			ServerContext.Instance.RepositoryContainer.InfoRepository.UpdateDisChargeMode( this );
			return true;
		}

		/// <summary>
		/// Same transitions and persistence as DischargingStart.
		/// </summary>
		public bool DischargingStart2()
		{
			lock( _changeDeviceStateLock ) {
				switch( DeviceState ) {
					case DeviceState.NORMAL:
						SetDeviceState( DeviceState.DISCHARGE_MODE );
						break;

					case DeviceState.MEASURING_RESISTANCE:
						SetDeviceState( DeviceState.DISCHARGE_MODE );
						break;

					case DeviceState.DISCHARGE_MODE:
						SetDeviceState( DeviceState.DISCHARGE_MEASURING_RESISTANCE );
						break;

					default:
						return false;
				}
			}

			ServerContext.Instance.RepositoryContainer.InfoRepository.UpdateDisChargeMode( this );
			return true;
		}

		/// <summary>
		/// Steps back one level. DISCHARGE_MEASURING_RESISTANCE returns to DISCHARGE_MODE, and only
		/// DISCHARGE_MODE returns to NORMAL, so leaving from the measuring state takes two calls.
		/// Other states return false and nothing is persisted.
		/// </summary>
		public bool DischargingEnd()
		{
			lock( _changeDeviceStateLock ) {
				switch( DeviceState ) {
					case DeviceState.DISCHARGE_MODE:
						SetDeviceState( DeviceState.NORMAL );
						break;

					case DeviceState.DISCHARGE_MEASURING_RESISTANCE:
						SetDeviceState( DeviceState.DISCHARGE_MODE );
						break;

					default:
						return false;
				}
			}

			ServerContext.Instance.RepositoryContainer.InfoRepository.UpdateDisChargeMode( this );
			return true;
		}

		/// <summary>
		/// Unlike SetDeviceNo and SetDeviceType, a changed period is also written to the info
		/// repository.
		/// </summary>
		public bool SetPeriod( int period )
		{
			if( Period == period )
				return false;

			Period = period;
			UpdateTime();
			ServerContext.Instance.RepositoryContainer.InfoRepository.UpdatePeriod( this );
			return true;
		}

		public event EventHandler MeasuringResistanceTimeChange;
		/// <summary>
		/// Stamps the resistance-measurement time and Timestamp, then raises
		/// MeasuringResistanceTimeChange. DeviceState is not changed.
		/// </summary>
		public void StartMeasuringResistance()
		{
			LastMeasuringResistanceTimeStamp = DateTime.Now.Ticks;
			UpdateTime();

			if( MeasuringResistanceTimeChange != null )
				MeasuringResistanceTimeChange( this, EventArgs.Empty );
		}

		public bool SetDeviceNo( int deviceNo )
		{
			if( DeviceNo == deviceNo )
				return false;

			DeviceNo = deviceNo;
			UpdateTime();

			return true;
		}

		public bool SetDeviceType( DeviceType type )
		{
			if( DeviceType == type )
				return false;

			DeviceType = type;
			UpdateTime();

			return true;
		}

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder
				.AppendFormat( "ID    : {0}.", Id ).AppendLine()
				.AppendFormat( "Type  : {0}.", DeviceType ).AppendLine()
				.AppendFormat( "Link  : {0}.", LinkInfo ).AppendLine()
				.AppendFormat( "Units : {0}.", NumOfUnit ).AppendLine()
				.AppendFormat( "Cells : {0}.", NumOfCells ).AppendLine()
				.AppendFormat( "Period: {0}.", Period ).AppendLine()
				.AppendFormat( "State1: {0}.", MonitorState ).AppendLine()
				.AppendFormat( "State2: {0}.", DeviceState ).AppendLine()
				.AppendFormat( "IsNotRegisted: {0}.", IsNotRegisted ).AppendLine()
				.AppendFormat( "Time  : {0}.", Time );

			return stringBuilder.ToString();
		}

		/// <summary>
		/// Hands out the same lock object the discharge methods use, so callers can hold it around
		/// their own reads or writes of DeviceState.
		/// </summary>
		public object ChangeDeviceStateLock => _changeDeviceStateLock;
	}
}
