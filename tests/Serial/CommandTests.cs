/*
 * Checks the serial protocol's text and timing rules. The first test checks the raw line of each
 * command kind under a culture that uses a decimal comma. It also checks that a time sync reads
 * SerialTime and records it on the controller. The other tests check when a pending command
 * expires and how a handshake reply is judged. Tests set SerialTime.Now, so Dispose puts back the
 * system time provider.
 */
using System;
using System.Globalization;
using System.Linq;
using BotTangoSerial;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Serial
{
    [Collection("Serial")]
    public class CommandTests : IDisposable
    {
        public void Dispose()
        {
            SerialTime._time = new SystemTimeProvider();
        }

        [Fact]
        public void EveryCommandKindWritesInvariantTextUnderADecimalCommaCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE formats 2.5 as "2,5", so the dotted numbers expected below show that command
            // text is written culture-invariant.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            // Curve times are sent relative to this sync time: a curve starting at 12500 goes out
            // as 2500.
            var c = new SerialController(() => "test") { LastSyncTimeInMS = 10000 };
            var curve = new BezierCurve(new Point(12500, 0.25f), new Point(100, 0.1f), new Point(14000, 0.75f), new Point(-200, -0.05f));
            Command[] commands =
            {
                new Command.RequestHandshake(c, 1234), new Command.DeregisterAllEffectors(c), new Command.DeregisterEffector(c, "m1"),
                new Command.RegisterPinServo(c, 9, 1000, 2000, 300, 1500), new Command.RegisterI2CServo(c, 64, 2, 1000, 2000, 300, 1500),
                new Command.RegisterPinStepper(c, 1, 2, 3, 4, 100, 200, 300, 50), new Command.RegisterStepDirStepper(c, 5, 6, true, 100, 200, 300, 50),
                new Command.RegisterI2CStepper(c, 64, 1, 100, 200, 300, 50), new Command.RegisterCurvedEventCaster(c, "e1", 2.5f, 0.12345f),
                new Command.RegisterOnOffEventCaster(c, "e2", false), new Command.RegisterTriggerEventCaster(c, "e3"),
                new Command.RegisterColorEventCaster(c, "e4", 255, 128, 0), new Command.RegisterCustomMotor(c, "m2", 0, 4095, 500, 2048),
                new Command.ClearAllCurves(c),
                new Command.SetInstantBezierCurve(c, "m1", 0.4567f, DriverSignalPrecision.Default),
                new Command.SetInstantBezierCurve(c, "m1", 0.4567f, DriverSignalPrecision.Float_32),
                new Command.SetBezierCurve(c, "m1", true, curve, DriverSignalPrecision.Default),
                new Command.SetBezierCurve(c, "m1", true, curve, DriverSignalPrecision.Float_32),
                new Command.SetOnOffCurve(c, "o1", true, true, 10250), new Command.SetTriggerCurve(c, "t1", false, 777),
                new Command.SetColorCurve(c, "c1", true, new ColorCurve(11000, 12000, new Color(1, 0.5f, 0), new Color(0, 0, 1))),
                new Command.SetInstantColorCurve(c, "c1", new Color(0.2f, 0.4f, 0.6f)),
                new Command.ManualResyncMotor(c, "m1", 42), new Command.ClearEffectorCurves(c, "m1"),
            };
            // Default precision sends values times 1000, rounded: 0.4567 becomes 457, 0.25 becomes
            // 250 and -0.05 becomes -50, while Float_32 sends them as they are. A colour channel
            // is scaled to 255, so 0.5 becomes 128. The duration is end minus start: 14000 − 12500
            // = 1500. A bool goes out as 1 or 0, and 0.12345 is cut to three decimals.
            Assert.Equal(new[]
            {
                "hRQ,1234", "xE", "xUE,m1",
                "rSVPin,9,1000,2000,300,1500", "rSVI2C,64,2,1000,2000,300,1500",
                "rSTPin,1,2,3,4,100,200,300,50", "rSTDir,5,6,1,100,200,300,50",
                "rSTi2c,64,1,100,200,300,50", "rECC,e1,2.5,0.123",
                "rECOnOff,e2,0", "rECTrig,e3",
                "rECColor,e4,255,128,0", "rMTR,m2,0,4095,500,2048",
                "xC",
                "sCI,m1,457",
                "sCI,m1,0.4567",
                "sC,m1,2500,1500,250,100,100,750,-200,-50",
                "sC,m1,2500,1500,0.25,100,0.1,0.75,-200,-0.05",
                "sCO,o1,250,1", "sCT,t1,777",
                "sCC,c1,1000,1000,255,128,0,0,0,255",
                "sCCI,c1,51,102,153",
                "sycM,m1,42", "xUC,m1",
            }, commands.Select(command => command.Raw));
            CultureInfo.CurrentCulture = culture;

            SerialTime.Now = 5000;
            // SyncTime reads SerialTime.Now and also stores that time as the controller's last
            // sync.
            Assert.Equal("tSYN,5000", new Command.SyncTime(c).Raw);
            Assert.Equal(5000, c.LastSyncTimeInMS);
        }

        [Fact]
        public void PendingCommandExpiresAfterThreeRetriesOrOneSecondFromItsSend()
        {
            SerialTime.Now = 2000;
            // The command was sent at 1000 and it is now 2000, exactly 1 s later: with two retries
            // it is not yet expired.
            var pending = new PendingCommand(new Command.ClearAllCurves(null), 1000) { RetryCount = 2 };
            Assert.False(pending.IsExpired);
            pending.RetryCount = 3;
            Assert.True(pending.IsExpired);
            pending.RetryCount = 0;
            SerialTime.Now = 2001;
            // 1001 ms after sending, the command expires even with no retries.
            Assert.True(pending.IsExpired);
        }

        [Theory]
        [InlineData("btngoHSK,v1,1,42", true, true, true)]
        [InlineData("btngoHSK,v0,1,42", true, false, true)]
        [InlineData("btngoHSK,v1,0,42", true, true, false)]
        [InlineData("btngoHSK,v1,1,43", false, false, false)]
        [InlineData("OK", false, false, false)]
        [InlineData("", false, false, false)]
        [InlineData(null, false, false, false)]
        public void HandshakeReplyIsCompleteOnlyForThisRequestsCode(string response, bool complete, bool versionMatch, bool acceptingCommands)
        {
            // The reply fields are a prefix, the driver version, an accepting-commands flag and
            // the request's code. A wrong code (43) makes nothing true, while a wrong version
            // still counts as complete.
            var result = new HandshakeValidator().Validate(response, "v1", 42);
            Assert.Equal((complete, versionMatch, acceptingCommands), (result.complete, result.versionMatch, result.acceptingCommands));
        }
    }
}
