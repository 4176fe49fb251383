/*
 * Turns device commands into comma-separated text lines for a serial link: a command word first,
 * then the arguments. Commands with fixed arguments pass their tokens to the private base
 * constructor, which builds Raw once. Commands whose values are times, curves or colors override
 * Raw so the text is rebuilt on every read. Those time-based commands read the controller's
 * LastSyncTimeInMS at that moment. SyncTime writes LastSyncTimeInMS when its Raw is read, so times
 * read later are measured from that new sync.
 */
using UnityEngine;
using System;
using System.Globalization;

namespace BotTangoSerial
{
    /// <summary>
    /// Two commands are equal when their Raw strings match, even if they are different nested
    /// types. Each nested class either fixes its tokens in the constructor or overrides Raw.
    /// </summary>
    public class Command
    {
        /// <summary>
        /// Only the Raw overrides read this, to get LastSyncTimeInMS. The curve, on-off, trigger
        /// and color commands treat a null controller as a sync time of 0. SyncTime uses it without
        /// a null check.
        /// </summary>
        private SerialController controller;
        /// <summary>
        /// Assigning the getter-only Raw here writes its backing field directly and never calls an
        /// override. Subclasses that override Raw pass only their command word, so this stored
        /// value is hidden behind the override.
        /// </summary>
        private Command(SerialController controller, params object[] tokens)
        {
			this.controller = controller;
            Raw = CreateRaw(tokens);
        }
        /// <summary>
        /// Joins the tokens with commas, so the result is the same as a plain join, e.g. { "sCO",
        /// "a", 120, true } gives "sCO,a,120,1". A single token gives just the command word. An
        /// empty array throws on tokens[0]. The first token is formatted without float32Precision,
        /// which only matters if it were a float.
        /// </summary>
        private string CreateRaw(object[] tokens, bool float32Precision = false)
        {
            var raw = Stringify(tokens[0]);
            // The loop covers the middle tokens, from index 1 up to Length-2. The last token is
            // added after the loop, so with two tokens the loop does not run.
            for (int i = 1; i <= tokens.Length - 2; i++)
            {
                raw = raw + "," + Stringify(tokens[i], float32Precision);
            }
            if (tokens.Length > 1)
            {
                raw = raw + "," + Stringify(tokens[tokens.Length - 1], float32Precision);
            }
            return raw;
        }

        private string Stringify(object token, bool float32Precision = false)
        {
            // Floats always use the invariant culture, so the decimal separator is a dot on every
            // locale.
            if (token is float)
            {
                // In full-precision mode the float gets the default invariant formatting.
                // Otherwise it is trimmed to at most three decimals with no trailing zeros:
                // 0.12345f gives "0.123", 1.5f gives "1.5" and 2f gives "2".
                return float32Precision
                    ? ((float)token).ToString(CultureInfo.InvariantCulture)
                    : ((float)token).ToString("0.###", CultureInfo.InvariantCulture);
            }
            if (token is bool)
            {
                return ((bool)token ? 1 : 0).ToString(CultureInfo.InvariantCulture); // serial implementation uses 0s and 1s instead of true and false
            }
            // Ints, longs and strings go through Convert.ToString with the invariant culture, so
            // numbers carry no group separators.
            return Convert.ToString(token, CultureInfo.InvariantCulture);
        }

		public override bool Equals(object obj)
		{
			var other = obj as Command;
			// Equality ignores the runtime type and Name. Only the text sent matters, so a
			// Dictionary or HashSet treats commands with the same Raw text as duplicates.
			return (other != null) && Raw.Equals(other.Raw);
		}

		public override int GetHashCode()
		{
			// Uses the same Raw value as Equals, which keeps equal commands hashing alike. On an
			// overriding subclass, both methods run its Raw getter.
			return Raw == null ? 0 : Raw.GetHashCode();
		}

		/// <summary>
		/// object.Equals handles null on either side before calling the override, so comparing
		/// against null does not throw.
		/// </summary>
		public static bool operator ==(Command left, Command right)
		{
			return object.Equals(left, right);
		}

		public static bool operator !=(Command left, Command right)
		{
			return !object.Equals(left, right);
		}
		public override string ToString()
		{
			// Gives the wire text plus the concrete nested class name, e.g. "xC (ClearAllCurves)".
			return Raw + " (" + GetType().Name + ")";
		}

        /// <summary>
        /// Virtual so that time- and value-dependent commands can compute their text when it is
        /// read rather than when they are built.
        /// </summary>
        public virtual string Raw { get; }

        /// <summary>
        /// The base never sets Name, so it stays null unless a subclass overrides it. Every nested
        /// class here overrides it.
        /// </summary>
        public virtual string Name { get; }

        // protocol
        private static string HANDSHAKE_REQUEST = "hRQ";
        private static string TIME_SYNC = "tSYN"; // later timed messages are sent relative to the last sync time

        public static string HANDSHAKE = "btngoHSK";

        // deregistration
        private static string DEREGISTER_ALL_EFFECTORS = "xE";
        private static string DEREGISTER_EFFECTOR = "xUE";

        // registration
        private static string REGISTER_PIN_SERVO = "rSVPin";
        private static string REGISTER_I2C_SERVO = "rSVI2C";
        private static string REGISTER_PIN_STEPPER = "rSTPin";
        private static string REGISTER_DIR_STEPPER = "rSTDir";
        private static string REGISTER_I2C_STEPPER = "rSTi2c";
        private static string REGISTER_CUSTOM_MOTOR = "rMTR";
        private static string REGISTER_EVENTCASTER_CURVE = "rECC";
        private static string REGISTER_EVENTCASTER_ONOFF = "rECOnOff";
        private static string REGISTER_EVENTCASTER_TRIGGER = "rECTrig";
        private static string REGISTER_EVENTCASTER_COLOR = "rECColor";

        // control
        private static string SET_CURVE = "sC";
        private static string SET_INSTANTCURVE = "sCI"; // just the two values with no time for instant movement
        private static string SET_ONOFF = "sCO";
        private static string SET_TRIGGER = "sCT";
        private static string SET_COLOR = "sCC";
        private static string SET_INSTANTCOLORCURVE = "sCCI";
        private static string MANUAL_RESYNC = "sycM";
        private static string CLEAR_ALL_CURVES = "xC";
        private static string CLEAR_EFFECTOR_CURVES = "xUC";

		public class RequestHandshake : Command
        {
            public override string Name { get { return "Request Handshake"; } }
            /// <summary>
            /// Sends the command word followed by the integer code, e.g. "hRQ,42".
            /// </summary>
            public RequestHandshake(SerialController controller, int code) : base(controller, HANDSHAKE_REQUEST, code) { }
        }


        public class DeregisterAllEffectors : Command
        {
            public override string Name { get { return "Deregister All Effectors"; } }
            public DeregisterAllEffectors(SerialController controller) : base(controller, DEREGISTER_ALL_EFFECTORS) { }
        }


        public class DeregisterEffector : Command
        {
            public override string Name { get { return "Deregister Effector"; } }
            /// <summary>
            /// The identifier is written as-is, so a comma inside it would split into extra fields
            /// on the wire.
            /// </summary>
            public DeregisterEffector(SerialController controller, string identifier) : base(controller, DEREGISTER_EFFECTOR, identifier) { }
        }


        public class RegisterPinServo : Command
        {
            public override string Name { get { return "Register Servo"; } }
            public RegisterPinServo(SerialController controller, int pin, int minPwm, int maxPwm, int maxSpeed, int startPwm) : base(controller, REGISTER_PIN_SERVO, pin, minPwm, maxPwm, maxSpeed, startPwm) { }
        }


        public class RegisterI2CServo : Command
        {
            public override string Name { get { return "Register Servo"; } }
            public RegisterI2CServo(SerialController controller, int i2caddress, int pin, int minPwm, int maxPwm, int maxSpeed, int startPwm) : base(controller, REGISTER_I2C_SERVO, i2caddress, pin, minPwm, maxPwm, maxSpeed, startPwm) { }
        }


        public class RegisterPinStepper : Command
        {
            public override string Name { get { return "Register Pin Stepper"; } }
            public RegisterPinStepper(SerialController controller, int pin0, int pin1, int pin2, int pin3, int maxCounter, int maxClock, int maxSpeed, int startingStepOffset) : base(controller, REGISTER_PIN_STEPPER, pin0, pin1, pin2, pin3, maxCounter, maxClock, maxSpeed, startingStepOffset) { }
        }


        public class RegisterStepDirStepper : Command
        {
            public override string Name { get { return "Register Step Dir Stepper"; } }
            /// <summary>
            /// clockwiseIsLow goes out as 1 or 0 through Stringify's bool rule.
            /// </summary>
            public RegisterStepDirStepper(SerialController controller, int stepPin, int dirPin, bool clockwiseIsLow, int maxCounter, int maxClock, int maxSpeed, int startingStepOffset) : base(controller, REGISTER_DIR_STEPPER, stepPin, dirPin, clockwiseIsLow, maxCounter, maxClock, maxSpeed, startingStepOffset) { }
        }


        public class RegisterI2CStepper : Command
        {
            public override string Name { get { return "Register i2c Stepper"; } }
            public RegisterI2CStepper(SerialController controller, int address, int pin, int maxCounter, int maxClock, int maxSpeed, int startingStepOffset) : base(controller, REGISTER_I2C_STEPPER, address, pin, maxCounter, maxClock, maxSpeed, startingStepOffset) { }
        }


        public class RegisterCurvedEventCaster : Command
        {
            public override string Name { get { return "Register Curved Event Caster"; } }
            /// <summary>
            /// These two floats use the default three-decimal formatting, because the constructor
            /// path never sets float32Precision.
            /// </summary>
            public RegisterCurvedEventCaster(SerialController controller, string identifier, float maxSpeed, float startingMovement) : 
                base(controller, REGISTER_EVENTCASTER_CURVE, identifier, maxSpeed, startingMovement) { }
        }

        public class RegisterOnOffEventCaster : Command
        {
            public override string Name { get { return "Register On Off Event Caster"; } }
            public RegisterOnOffEventCaster(SerialController controller, string identifier, bool startOn) :
                base(controller, REGISTER_EVENTCASTER_ONOFF, identifier, startOn) { }
        }

        public class RegisterTriggerEventCaster : Command
        {
            public override string Name { get { return "Register Trigger Event Caster"; } }
            public RegisterTriggerEventCaster(SerialController controller, string identifier) :
                base(controller, REGISTER_EVENTCASTER_TRIGGER, identifier) { }
        }

        public class RegisterColorEventCaster : Command
        {
            public override string Name { get { return "Register Color Event Caster"; } }
            /// <summary>
            /// Start color channels are sent as the integers given, with no scaling. The color
            /// curve commands scale 0..1 floats to 0..255 themselves.
            /// </summary>
            public RegisterColorEventCaster(SerialController controller, string identifier, int startR, int startG, int startB)
                : base(controller, REGISTER_EVENTCASTER_COLOR, identifier, startR, startG, startB) { }
        }


        public class RegisterCustomMotor : Command
        {
            public override string Name { get { return "Register Custom Motor"; } }
            public RegisterCustomMotor(SerialController controller, string identifier, int minSignal, int maxSignal, int maxSpeed, int startingSignal) : base(controller, REGISTER_CUSTOM_MOTOR, identifier, minSignal, maxSignal, maxSpeed, startingSignal) { }
        }


        public class ClearAllCurves : Command
        {
            public override string Name { get { return "Clear All Curves"; } }
            public ClearAllCurves(SerialController controller) : base(controller, CLEAR_ALL_CURVES) { }
        }
        

        public class SetInstantBezierCurve : Command
        {
            private string identifier;
            private float movement;
            private DriverSignalPrecision signalPrecision;
            public override string Name { get { return "Set Instant Effector Curve"; } }
            public SetInstantBezierCurve(SerialController controller, string identifier, float movement, DriverSignalPrecision signalPrecision) : base(controller, SET_INSTANTCURVE)
            {
                this.identifier = identifier;
                this.movement = movement;
                this.signalPrecision = signalPrecision;
            }

            /// <summary>
            /// Rebuilt on every read from the stored movement, so the full-precision flag is used
            /// only here and never in the base constructor.
            /// </summary>
            public override string Raw
            {
                get
                {
                    // In the integer form, movement is sent in thousandths and rounded, e.g.
                    // 0.4567 becomes 457. Mathf.RoundToInt sends halves to the even integer.
                    var m0 = Mathf.RoundToInt(movement * 1000);
                    return CreateRaw(
                        signalPrecision == DriverSignalPrecision.Float_32
                            ? new object[] { SET_INSTANTCURVE, identifier, movement }
                            : new object[] { SET_INSTANTCURVE, identifier, m0 },
                        signalPrecision == DriverSignalPrecision.Float_32);
                }
            }
        }


        public class SetBezierCurve : Command
        {
            private string identifier;
            private BezierCurve curve;
            private bool offsetFromLastSync;
            private DriverSignalPrecision signalPrecision;
            public override string Name { get { return "Set Effector Curve"; } }
            public SetBezierCurve(SerialController controller, string identifier, bool offsetFromLastSync, BezierCurve curve, DriverSignalPrecision signalPrecision) :
                base(controller, SET_CURVE)
            { 
                this.identifier = identifier;
                this.curve = curve;
                this.offsetFromLastSync = offsetFromLastSync;
                this.signalPrecision = signalPrecision;
            }

            /// <summary>
            /// Sends the command word, then identifier, start time, duration, start value, start
            /// control time and value, end value, end control time and value. Values are either
            /// thousandths or floats printed in full.
            /// </summary>
            public override string Raw
            {
                get
                {
                    // The start time becomes relative to the last sync only when
                    // offsetFromLastSync is set and a controller exists. With a sync at 1000 ms
                    // and Start.X = 1500.4, t0 is 500.
                    var t0 = Mathf.RoundToInt(curve.Start.X - (offsetFromLastSync && controller != null ? controller.LastSyncTimeInMS : 0));
                    var m0 = Mathf.RoundToInt(curve.Start.Y * 1000);
                    var m0_float = curve.Start.Y;

                    // Control point X values are sent as they are, rounded, with no sync offset
                    // and no subtraction of the start time, unlike t0 and t1.
                    var tc0 = Mathf.RoundToInt(curve.StartControl.X);
                    var mc0 = Mathf.RoundToInt(curve.StartControl.Y * 1000);
                    var mc0_float = curve.StartControl.Y;

                    // The end time is sent as a duration from the start, not an absolute time.
                    // Start.X = 1500.4 and End.X = 2500 give a rounded 999.6, which is 1000.
                    var t1 = Mathf.RoundToInt(curve.End.X - curve.Start.X);
                    // Thousandths here too: End.Y = 0.75 gives 750. The float form keeps 0.75
                    // unscaled.
                    var m1 = Mathf.RoundToInt(curve.End.Y * 1000);
                    var m1_float = curve.End.Y;

                    var tc1 = Mathf.RoundToInt(curve.EndControl.X);
                    var mc1 = Mathf.RoundToInt(curve.EndControl.Y * 1000);
                    var mc1_float = curve.EndControl.Y;

                    return CreateRaw(
                        signalPrecision == DriverSignalPrecision.Float_32
                            ? new object[] { SET_CURVE, identifier, t0, t1, m0_float, tc0, mc0_float, m1_float, tc1, mc1_float }
                            : new object[] { SET_CURVE, identifier, t0, t1, m0, tc0, mc0, m1, tc1, mc1 },
                        signalPrecision == DriverSignalPrecision.Float_32);
                }
            }
        }


        public class SetOnOffCurve : Command
        {
            private string identifier;
            private bool on;
            private long timeInMs;
            private bool offsetFromLastSync;
            public override string Name { get { return "Set Effector On Off"; } }
            public SetOnOffCurve(SerialController controller, string identifier, bool on, bool offsetFromLastSync, long timeInMs) : base(controller, SET_ONOFF)
            {
                this.identifier = identifier;
                this.on = on;
                this.timeInMs = timeInMs;
                this.offsetFromLastSync = offsetFromLastSync;
            }

            public override string Raw
            {
                get
                {
                    // The cast to int means the time from the last sync must fit in int range,
                    // about 24.8 days in milliseconds. The on flag is sent as 1 or 0.
                    var t0 = (int)(timeInMs - (offsetFromLastSync && controller != null ? controller.LastSyncTimeInMS : 0));
                    return CreateRaw(new object[] { SET_ONOFF, identifier, t0, on });
                }
            }
        }


        public class SetTriggerCurve : Command
        {
            private string identifier;
            private long timeInMs;
            private bool offsetFromLastSync;
            public override string Name { get { return "Set Effector On Off"; } }
            public SetTriggerCurve(SerialController controller, string identifier, bool offsetFromLastSync, long timeInMs) : base(controller, SET_TRIGGER)
            {
                this.identifier = identifier;
                this.timeInMs = timeInMs;
                this.offsetFromLastSync = offsetFromLastSync;
            }

            public override string Raw
            {
                get
                {
                    // Uses the same sync-relative rule as SetOnOffCurve. A trigger carries only a
                    // time and no value.
                    var t0 = (int)(timeInMs - (offsetFromLastSync && controller != null ? controller.LastSyncTimeInMS : 0));
                    return CreateRaw(new object[] { SET_TRIGGER, identifier, t0 });
                }
            }
        }


        public class SetColorCurve : Command
        {
            private string identifier;
            private ColorCurve curve;
            private bool offsetFromLastSync;
            public override string Name { get { return "Set Effector Color"; } }
            public SetColorCurve(SerialController controller, string identifier, bool offsetFromLastSync, ColorCurve curve) : base(controller, SET_COLOR)
            {
                this.identifier = identifier;
                this.curve = curve;
                this.offsetFromLastSync = offsetFromLastSync;
            }

            public override string Raw
            {
                get
                {
                    // StartTime becomes relative to the last sync when that is requested, and
                    // EndTime is sent as a duration from StartTime.
                    var t0 = (int)(curve.StartTime - (offsetFromLastSync && controller != null ? controller.LastSyncTimeInMS : 0));
                    var t1 = (int)(curve.EndTime - curve.StartTime);
                    // Channels are scaled from 0..1 to 0..255 and rounded, with no clamping: 1.0
                    // gives 255 and 0.5 gives 127.5, which rounds to 128. Values outside 0..1
                    // produce numbers outside 0..255.
                    var r0 = Mathf.RoundToInt(curve.startColor.r * 255);
                    var g0 = Mathf.RoundToInt(curve.startColor.g * 255);
                    var b0 = Mathf.RoundToInt(curve.startColor.b * 255);

                    var r1 = Mathf.RoundToInt(curve.endColor.r * 255);
                    var g1 = Mathf.RoundToInt(curve.endColor.g * 255);
                    var b1 = Mathf.RoundToInt(curve.endColor.b * 255);
                    return CreateRaw(new object[] { SET_COLOR, identifier, t0, t1, r0, g0, b0, r1, g1, b1 });
                }
            }
        }


        public class SetInstantColorCurve : Command
        {
            private string identifier;
            private Color color;
            public override string Name { get { return "Set Instant Effector Color"; } }
            public SetInstantColorCurve(SerialController controller, string identifier, Color color) : base(controller, SET_INSTANTCOLORCURVE)
            {
                this.identifier = identifier;
                this.color = color;
            }

            public override string Raw
            {
                get
                {
                    // Uses the same 0..1 to 0..255 scaling as SetColorCurve, but with no times, so
                    // the effector changes at once.
                    var r = Mathf.RoundToInt(color.r * 255);
                    var g = Mathf.RoundToInt(color.g * 255);
                    var b = Mathf.RoundToInt(color.b * 255);
                    return CreateRaw(new object[] { SET_INSTANTCOLORCURVE, identifier, r, g, b });
                }
            }
        }


        public class ManualResyncMotor : Command
        {
            public override string Name { get { return "Manual Resync"; } }
            /// <summary>
            /// The resync value is sent as a plain integer after the identifier.
            /// </summary>
            public ManualResyncMotor(SerialController controller, string identifier, int manualResyncValue) : base(controller, MANUAL_RESYNC, identifier, manualResyncValue) { }
        }


        public class ClearEffectorCurves : Command
        {
            public override string Name { get { return "Clear all curves on effector"; } }
            /// <summary>
            /// Unlike ClearAllCurves, this targets one effector by its identifier.
            /// </summary>
            public ClearEffectorCurves(SerialController controller, string identifier) : base(controller, CLEAR_EFFECTOR_CURVES, identifier) { }
        }

		public class SyncTime : Command
        {
            public override string Name { get { return "Time Sync"; } }
            public SyncTime(SerialController controller) : base(controller, TIME_SYNC) { }
            /// <summary>
            /// Each read of Raw, including reads by Equals, GetHashCode and ToString, stamps a new
            /// sync time on the controller. Time-based commands whose Raw is read afterwards become
            /// relative to that stamp.
            /// </summary>
            public override string Raw {
                get {
					// The controller must be non-null here. The stamp has to come before the text
					// is built, because the text carries that same value.
					controller.LastSyncTimeInMS = SerialTime.Now;
					return CreateRaw(new object[] { TIME_SYNC, controller.LastSyncTimeInMS });
                }
            }
        }
    }
}
