/*
 * Tests a controller's loop from the board's side. Time is fixed through SerialTime.Now, so the
 * loop sees time pass only when a test moves it. The constructor starts the controller on a free
 * port and connects a TestBoard to it. Each test reads the lines the loop sends and answers as the
 * board would. Dispose stops the controller, waits for its stop report, then closes the board and
 * restores real time.
 */
using System;
using System.Linq;
using BotTangoSerial;
using Xunit;

namespace Studio.Tests.Serial
{
    /// <summary>
    /// Drives a networked controller's loop with the test playing the board over TCP, on a fixed
    /// SerialTime.
    /// </summary>
    [Collection("Serial")]
    public class SerialControllerTests : IDisposable
    {
        private readonly SerialController controller = new SerialController(() => "test");
        private readonly TestCallbacks callbacks = new TestCallbacks();
        private readonly TestBoard board;

        public SerialControllerTests()
        {
            SerialLibrary.Setup(new ConsoleLogger(), SerialMode.REAL);
            SerialTime.Now = 5000;
            int port = TestBoard.FreePort();
            controller.Start(port, "v1", callbacks);
            board = TestBoard.Connect(port);
        }

        public void Dispose()
        {
            controller.Stop();
            // This waits for the loop thread to report that it stopped before the board's
            // connection closes.
            callbacks.Stopped.Wait(3000);
            board.Dispose();
            SerialTime._time = new SystemTimeProvider();
        }

        [Fact]
        public void HandshakeIsResentEveryTwoSecondsAndTimesOutAfterSix()
        {
            // Each command seen here arrives after an empty line.
            Assert.Equal("", board.ReadLine());
            string request = board.ReadLine();
            // The request must end in ",h" plus the byte sum of everything before it.
            Assert.Equal(TestBoard.Hashed(request.Substring(0, request.LastIndexOf(",h"))), request);
            Assert.StartsWith("hRQ,", request);

            SerialTime.Now = 7000;
            // At 7000, exactly 2 s after the first send at 5000, nothing is resent yet.
            Assert.True(board.NothingWithin(100));
            SerialTime.Now = 7001;
            Assert.Equal(new[] { "", request }, new[] { board.ReadLine(), board.ReadLine() });

            // At 11001, more than 6 s after the first request, the loop gives up: it stops and
            // reports a single HandshakeTimeoutException.
            SerialTime.Now = 11001;
            Assert.True(callbacks.Stopped.Wait(3000));
            Assert.IsType<HandshakeTimeoutException>(callbacks.Errors.Single());
        }

        [Fact]
        public void EventCasterRegistersThenSendsCurvesInTimeOrderOnePerOk()
        {
            Assert.Equal("", board.ReadLine());
            string code = board.ReadLine().Split(',')[1];
            // The reply gives version v1, accepting commands (1), and the request's own code, so
            // the loop goes on to sync at the fixed time 5000.
            board.Write("btngoHSK,v1,1," + code, "OK");
            Assert.Equal(new[] { "", TestBoard.Hashed("tSYN,5000") }, new[] { board.ReadLine(), board.ReadLine() });

            ISerialEffector effector = controller.AddEventCaster(new TriggerEventCasterHardwareConfiguration("media1"));
            effector.Start();
            effector.AddCurve(new BezierCurve(new Point(2, 1), new Point(0, 0), new Point(3, 0), new Point(0, 0)));
            // The curves are added later one first. The one starting at 1 s goes out first, as
            // 1000 ms long 500, with 0 to 1 scaled to 0 to 1000.
            effector.AddCurve(new BezierCurve(new Point(1, 0), new Point(0.25f, 0), new Point(1.5f, 1), new Point(-0.25f, 0)));
            Assert.Equal(TestBoard.Hashed("rECTrig,media1"), board.ReadLine());
            // Until the board answers OK, no further command is sent, so only one is in flight at
            // a time.
            Assert.True(board.NothingWithin(200));
            board.Write("OK");
            Assert.Equal(TestBoard.Hashed("sC,media1,1000,500,0,250,0,1000,-250,0"), board.ReadLine());
            board.Write("OK");
            Assert.Equal(TestBoard.Hashed("sC,media1,2000,1000,1000,0,0,0,0,0"), board.ReadLine());
            board.Write("OK");

            effector.ClearAllCurves();
            Assert.Equal(TestBoard.Hashed("xUC,media1"), board.ReadLine());
            board.Write("OK");

            // A reset device is synced again and gets the started effector registered again.
            board.Write("BOOT");
            // After BOOT, the controller syncs again and registers the started effector again.
            Assert.Equal(new[] { "", TestBoard.Hashed("tSYN,5000"), TestBoard.Hashed("rECTrig,media1") },
                new[] { board.ReadLine(), board.ReadLine(), board.ReadLine() });
            board.Write("OK", "OK");

            controller.Stop();
            // On stop, the loop sends xE and reports stopping. The one error is the earlier reset,
            // a DeviceResetException.
            Assert.Equal(new[] { "", TestBoard.Hashed("xE") }, new[] { board.ReadLine(), board.ReadLine() });
            Assert.True(callbacks.Stopped.Wait(3000));
            Assert.False(controller.IsStarted);
            Assert.IsType<DeviceResetException>(callbacks.Errors.Single());
        }

        [Fact]
        public void StartRightAfterStopRunsTheNewLoopOnly()
        {
            Assert.Equal("", board.ReadLine());
            controller.Stop();
            int port = TestBoard.FreePort();
            controller.Start(port, "v1", callbacks);
            using (TestBoard again = TestBoard.Connect(port))
            {
                Assert.Equal("", again.ReadLine());
                Assert.StartsWith("hRQ,", again.ReadLine());
                // The first loop's stop report has already come in. The controller counts as
                // started, and the new loop is the one that sent the request on the new port.
                Assert.True(callbacks.Stopped.IsSet);
                Assert.True(controller.IsStarted);
            }
        }
    }
}
