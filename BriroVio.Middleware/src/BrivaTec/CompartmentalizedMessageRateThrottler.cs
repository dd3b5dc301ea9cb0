using System.Diagnostics;
using System.Collections.Generic;

namespace BriroVio.Middleware.BrivaTec
{
	/// <summary>
	/// The Compartmentalized Message Rate Throttler is a helper class for creating an inactivity period
	/// based upon a message per second rate.
	/// </summary>
	public class CompartmentalizedMessageRateThrottler
	{
		/// <summary>
		/// The period length minimum is a constant indicating the minimum length in milliseconds for a single period.
		/// </summary>
		private const int PeriodLengthMinimum = 10;
		/// <summary>
		/// The period length maximum is a constant indicating the maximum length in milliseconds for a single period.
		/// </summary>
		private const int PeriodLengthMaximum = 1000;

		/// <summary>
		/// The milliseconds per second is a constant indicating the number of milliseconds in a second and is
		/// used for conversions for dealing with periods which internally deal with timer increments, not ticks.
		/// </summary>
		private const int MillisecondsPerSecond = 1000;

		/// <summary>
		/// The interval timer frequency holds the interval timer's ticks per second.
		/// </summary>
		private long intervalTimerFrequency;

		/// <summary>
		/// The messages per second holds the number of messages which define the maximum rate at which
		/// messages are allowed to flow into the throttler.
		/// </summary>
		private int messagesPerSecond;

		/// <summary>
		/// The period time stamp holds the timer interval length of a single period.
		/// </summary>
		private long periodTimeStamp;

		/// <summary>
		/// The number of periods holds the number of periods that the measured period containing each second's
		/// worth of tick information is divided into.
		/// </summary>
		private int numberOfPeriods;

		/// <summary>
		/// The last reset period holds the period number that the period information was last reset to.
		/// </summary>
		private int lastResetPeriod;

		/// <summary>
		/// The current period holds the period being measured in the collection of periods being used,
		/// initially set to zero.
		/// </summary>
		private int currentPeriod;

		/// <summary>
		/// The current period start time stamp holds the point in time where the last period was started.
		/// As messages come in and go out, updates and throttling is performed against this start point.
		/// When a new message introduces a new period, this timestamp is reset to accurately keep
		/// track of the proper positioning and to minimize drift.
		/// </summary>
		private long currentPeriodStartTimeStamp;

		/// <summary>
		/// The next period start time stamp holds the stamp at which the next period should start.  This
		/// point is based off the current period start time stamp and allows us to determine when the
		/// next period should take affect.  This allows us to determine if a message's timestamp
		/// which arrives has been delayed to a point which is beyond the next period, but also beyond
		/// the next next period.
		/// </summary>
		private long nextPeriodStartTimeStamp;

		/// <summary>
		/// The next next period start time stamp holds the stamp which represents the start of the period which
		/// follows the next period.  Being slightly ahead of requirements, this allows the throttling
		/// mechanism to avoid checking for whether the current period is the last one in the list.
		/// </summary>
		private long nextNextPeriodStartTimeStamp;

		/// <summary>
		/// The period info list holds the collection of period information instances for managing the
		/// measurements and resets associated with the compartmentalized message rate throttler's
		/// management of messages per second.
		/// </summary>
		private IList<PeriodInfo> periodInfoList = new List<PeriodInfo>();

		/// <summary>
		/// Constructs a CompartmentalizedMessageRateThrottler instance using the information
		/// concerning the desired rate and period length in milliseconds in terms of messages
		/// per second and milliseconds.
		/// </summary>
		/// <param name="messagesPerSecond">The messages per second to enforce for the throttler's maximum outgoing rate</param>
		/// <param name="periodLength">The period length in milliseconds to use for acumulating message counts relative
		/// to the messages/second rate.  The method checks to make sure that each period is the same length and that
		/// the period is at least 10ms in length, and does not exceed a second.  In addition, each period needs to
		/// divide the second perfectly without leaving any time without a period.  This way, it properly accounts
		/// for all time used for sending messages.</param>
		public CompartmentalizedMessageRateThrottler(int messagesPerSecond, int periodLength)
		{
			// Stopwatch ticks are the unit for every timestamp and inactivity value this class
			// returns, so the frequency is captured once and used for all conversions.
			intervalTimerFrequency = Stopwatch.Frequency;
			Initialize(messagesPerSecond, periodLength);
		}

		private void Initialize(int messagesPerSecond, int periodLength)
		{
			// The period must divide 1000 ms exactly so that the periods tile a whole second; 10,
			// 20, 25, 50, 100, 250, 500 and 1000 pass, while 30 or 300 throw.
			if (periodLength < PeriodLengthMinimum || periodLength > PeriodLengthMaximum ||
					0 != (PeriodLengthMaximum % periodLength))
			{
				throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
			}
			this.messagesPerSecond = messagesPerSecond;
			// Multiplying before dividing keeps precision; with a 10 MHz frequency and a 50 ms
			// period this gives 50 * 10000000 / 1000 = 500000 ticks.
			periodTimeStamp = (periodLength * intervalTimerFrequency) / MillisecondsPerSecond;
			// With a 50 ms period this yields 20 periods per second.
			numberOfPeriods = PeriodLengthMaximum / periodLength;

			// establish the collection of period infos
			for (int i = 0; i < numberOfPeriods; i++)
			{
				PeriodInfo periodInfo = new PeriodInfo( );
				// Taking the difference of cumulative integer quotients spreads the remainder so
				// that the per-period quotas always sum to exactly messagesPerSecond; for 7
				// messages over 4 periods the quotas are 1, 2, 2, 2.
				periodInfo.idealNumberOfMessages =
					(((i + 1) * this.messagesPerSecond) / numberOfPeriods) -
					((i * this.messagesPerSecond) / numberOfPeriods);
				periodInfoList.Add(periodInfo);
			}

			// ready to reset
			lastResetPeriod = 0;
			// The first period starts now with no carried-over allowance.
			SetPeriod(0, Stopwatch.GetTimestamp( ), 0);
		}

		/// <summary>
		/// Moves the window to the given period starting at timeStamp, clears its count and sets
		/// its cap to its quota plus any allowance carried from the previous period. The next and
		/// next-next boundaries are precomputed here so that the property getter only compares
		/// timestamps.
		/// </summary>
		private void SetPeriod(int period, long timeStamp, int allowedOverrunThisPeriod)
		{
			this.currentPeriod = period;
			this.currentPeriodStartTimeStamp = timeStamp;
			this.nextPeriodStartTimeStamp =
				this.currentPeriodStartTimeStamp + periodTimeStamp;
			this.nextNextPeriodStartTimeStamp =
				this.nextPeriodStartTimeStamp + periodTimeStamp;
			PeriodInfo periodInfo = periodInfoList[this.currentPeriod];
			periodInfo.currentNumberOfMessages = 0;
			periodInfo.maxNumberOfMessages =
				periodInfo.idealNumberOfMessages + allowedOverrunThisPeriod;
		}

		/// <summary>
		/// The Complete method is called to mark the completion of a message so that it can be counted
		/// in the current period for throttling purposes.  The method doesn't wait for the message's data
		/// to be successfully send, or even for the data to have left the box, but just to consider it
		/// successfully accounted for in terms of rate throttling and queued in the underlying TCP/IP
		/// transmit queue.
		/// </summary>
		public void Complete( )
		{
			// A zero rate disables throttling, so no counting is done.
			if (0 != messagesPerSecond)
			{
				PeriodInfo periodInfo = periodInfoList[this.currentPeriod];
				periodInfo.currentNumberOfMessages++;
			}
		}

		/// <summary>
		/// The GetInactivityPeriod method determines the inactivity that should be performed currently
		/// in order to not overrun the message per second rate being managed.  This method will
		/// automatically adjust for the time accumulating in the current period and the messages
		/// sent in that period.  This method is re-entrant, but because the class holds information
		/// in the object instance, calling code should guard against multiple threads calling
		/// this object.  It is expected that calling code will use the returned value to sleep
		/// until the time has arrived for sending the next message.
		/// </summary>
		/// <returns>A long integer is returned which represents the ticks which represents the
		/// inactivity necessary from now.  A zero value means no inactivity necessarily and
		/// indicates that the messages per second rate is well below.</returns>
		public long InactivityPeriod
		{
			// The three branches below differ only in which of the precomputed boundaries have
			// wrapped past the end of the long timestamp range, so an ordinary comparison would
			// misorder them.
			get
			{
				long inactivityPeriod = 0;
				// With a zero rate this always returns zero, meaning no throttling.
				if (0 != messagesPerSecond)
				{
					long itsNow = Stopwatch.GetTimestamp( );

					// determine whether a new period has arrived based off checking the
					// current timestamp against the next period and the next next period
					bool periodHasDelayed = false;  // assume that the next period will be the current one
					bool periodHasPassed = false;  // assume that the if this period is over, the next one is this one
					if (this.nextNextPeriodStartTimeStamp > this.currentPeriodStartTimeStamp)
					{
						// no timestamp wrap issue.  The next period is already passed the end
						// of the current period without overlapping the end of the timestamp
						if (itsNow < this.currentPeriodStartTimeStamp ||
								itsNow >= this.nextNextPeriodStartTimeStamp)
						{
							// the timestamp falls before the current period or after both the
							// current and the next one, so reset to the current period
							periodHasDelayed = true;
						}
						else if (itsNow >= this.nextPeriodStartTimeStamp &&
								itsNow < this.nextNextPeriodStartTimeStamp)
						{
							// the timestamp falls after the current period, so set the nextperiod
							periodHasPassed = true;
						}
					}
					else if (this.nextPeriodStartTimeStamp > this.currentPeriodStartTimeStamp)
					{
						// the next next period timestamp wraps the ticks, but the next one doesn't,
						// so calculate accordingly for timestamps clustered around the end
						// of the ticks and wrapping to the beginning of the ticks
						if (itsNow < this.currentPeriodStartTimeStamp &&
								itsNow >= this.nextNextPeriodStartTimeStamp)
						{
							// the timestamp falls before the current period but arrives
							// after the next next period, so reset to the current period
							periodHasDelayed = true;
						}
						else if (itsNow >= this.nextPeriodStartTimeStamp ||
								itsNow < this.nextNextPeriodStartTimeStamp)
						{
							// the timestamp falls after the current period but still before the next
							// next, or before the current period but after the next or the next next,
							// so the timestamp is at the next period yet, so use the next period
							periodHasPassed = true;
						}
					}
					else
					{
						// both the next period and the next next period wraps the ticks, so
						// only a timestamp before the current period can reach a later period
						if (itsNow < this.currentPeriodStartTimeStamp)
						{
							// the timestamp falls before the current period and wraps the ticks of the case
							// above, but only because both the current and the next period need to
							// wrap the ticks
							if (itsNow >= this.nextNextPeriodStartTimeStamp)
							{
								// the timestamp comes in after both the current and the next one, so
								// reset the current period because the period info has expired so long ago
								periodHasDelayed = true;
							}
							else if (itsNow >= this.nextPeriodStartTimeStamp)
							{
								// the timestamp comes in after the current period, so set the next period to this one
								periodHasPassed = true;
							}
						}
					}

					// manage the period info based off whether a new period should be established
					// along with disposing of old period infos which have long since expired
					if (periodHasDelayed)
					{
						// After a long gap the stale per-period state is dropped, and the cycle
						// restarts at the period after the last reset one instead of the period
						// that would follow in time.
						lastResetPeriod = GetNextPeriod(lastResetPeriod);

						// a period has delayed, probably due to protracted inactivity, so
						// reset the period to the period after the last reset period
						SetPeriod(lastResetPeriod, itsNow, 0);
					}
					else if (periodHasPassed)
					{
						// the next period has arrived, so check whether the current period
						// should be allowed to slip into the next period
						SetNextPeriod( );
					}

					// check if the number of messages reaches or exceeds the maximum
					// allowed in a given period
					PeriodInfo periodInfo = periodInfoList[this.currentPeriod];
					// This point is reached only once the cap is met; the wait runs to the next
					// period boundary in Stopwatch ticks, and ConvertPeriodToMilliseconds turns it
					// into a sleep length.
					if (periodInfo.currentNumberOfMessages >= periodInfo.maxNumberOfMessages)
					{
						// the period time has exceeded either because of inactivity
						// to too many messages and can no longer send any more this period.
						inactivityPeriod = this.nextPeriodStartTimeStamp - itsNow;
					}
				}
				return inactivityPeriod;
			}
		}

		/// <summary>
		/// Moves to the following period, which starts exactly at the precomputed boundary rather
		/// than at now, so that boundaries never drift. Unused quota from the finished period is
		/// carried over, capped at half of that period's quota; for a quota of 10 with 3 sent, the
		/// carry is min(7, 5) = 5, so the next period may send its own quota plus 5.
		/// </summary>
		private void SetNextPeriod( )
		{
			int periodExtension = 0;
			PeriodInfo periodInfo = periodInfoList[this.currentPeriod];
			if (periodInfo.currentNumberOfMessages < periodInfo.idealNumberOfMessages)
			{
				periodExtension = periodInfo.idealNumberOfMessages -
					periodInfo.currentNumberOfMessages;
			}
			this.SetPeriod(GetNextPeriod(this.currentPeriod), this.nextPeriodStartTimeStamp,
				global::System.Math.Min(periodExtension, periodInfo.idealNumberOfMessages / 2));
		}

		private int GetNextPeriod(int period)
		{
			// This wraps so that the periods cycle through one second repeatedly; for 20 periods,
			// period 19 is followed by period 0.
			return (period + 1) % numberOfPeriods;
		}

		/// <summary>
		/// The ConvertPeriodToMilliseconds method is used to transform an inactivity period of the
		/// class's interval timer mechanism and converts it to milliseconds based off division by
		/// the interval timer's frequency.  This method exists for the class's users so that it
		/// can be easily performed by sleeping code, etc.
		/// </summary>
		/// <param name="period">The long period value is passed as the period to convert to milliseconds and is
		/// based off the period returned from the InactivityPeriod property.</param>
		/// <returns>A long is returned which indicates the period in terms of milliseconds.</returns>
		public long ConvertPeriodToMilliseconds(long period)
		{
			// Multiplying first keeps sub-millisecond precision until the final division; for
			// 500000 ticks at 10 MHz this gives 50 ms, and any remainder is truncated.
			return (period * MillisecondsPerSecond) / intervalTimerFrequency;
		}

		private class PeriodInfo
		{
			/// <summary>
			/// This is the fixed quota set at construction; the current count is reset at each
			/// period start, and the maximum is the quota plus the carried allowance.
			/// </summary>
			public int idealNumberOfMessages;
			public int currentNumberOfMessages;
			public int maxNumberOfMessages;
		}
	}
}
