using System;

namespace IrrationalNumber {

	public abstract class TimeoutTimer	{

		protected const int timeOutMilliseconds = 5000;	//make sure functions return in less than 5 seconds.

		static int _skipCount = 0;
		static int _depthCount = 0;
		static bool _timedOut = false;
		static int _timeout = int.MaxValue;

		public static int BeginScope() { return BeginScope(false); }

		public static int BeginScope(bool reset) {
			// Only the outermost scope, or an explicit reset, starts the five-second window and
			// clears the skip counter; nested scopes share it.
			if (reset || (_depthCount == 0)) {
				_timeout = Environment.TickCount + timeOutMilliseconds;
				_skipCount = 0;
				_timedOut = false;
			}
			return ++_depthCount;
		}

		public static int EndScope() {
			if (--_depthCount == 0) {
				_timeout = int.MaxValue;
				_timedOut = false;
			}
			return _depthCount;
		}

		public static bool TimeExceeded() {					//this function can be somewhat expensive when called frequently
			if (_timedOut) return true;
			// Subtracting before comparing keeps the test right when TickCount wraps; once true it
			// stays true until the outermost EndScope.
			return _timedOut = _timeout - Environment.TickCount < 0;
		}

		public static bool TimeExceeded(int skipCount) {    //run TimeExceeded once every skipCount calls
			if (_timedOut) return true;

			if (_skipCount++ >= skipCount) {
				if (TimeExceeded())
					return true;
				_skipCount = 0;
			}

			return false;
		}
	}
}
