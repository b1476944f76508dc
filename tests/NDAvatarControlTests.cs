/*
 * Exercises NDAvatarControl through IAvatarControl the way a host would: each test writes a
 * temporary frames file, points NDAVATAR_FRAMES at it, initializes the control and then polls
 * UpdateData, Enable and the number of running helper processes. The helper count taken when the
 * instance is built is the baseline; tests that start a helper expect baseline plus one, and
 * Dispose waits until it falls back. xUnit builds a fresh instance for each test and calls Dispose
 * afterwards, so Uninitialize runs even when an assertion fails.
 */
using AvatarControl;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace NDVirtualAvatarControl.Tests
{
    /// <summary>
    /// Drives NDAvatarControl as the host does, with the helper stand-in reading a frames file.
    /// One class, since every test uses the same server name.
    /// </summary>
    public class NDAvatarControlTests : IDisposable
    {
        private readonly Int32 _helpersAtStart = Helpers();
        private readonly IAvatarControl _control = new NDAvatarControl();

        private static Int32 Helpers()
        {
            return Process.GetProcessesByName("Project.exe").Length;
        }

        /// <summary>
        /// Polls every 20 ms for up to 5 seconds and returns false on timeout instead of throwing,
        /// so callers wrap it in Assert.True where a timeout must fail the test.
        /// </summary>
        private static Boolean WaitFor(Func<Boolean> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 5000)
            {
                if (condition())
                {
                    return true;
                }
                Thread.Sleep(20);
            }
            return false;
        }

        // Writes the helper's frames file and initializes the control; returns what finish reported.
        private Boolean? Start(params String[] frames)
        {
            String path = Path.GetTempFileName();
            File.WriteAllLines(path, frames);
            // The environment variable is process-wide, so each call overwrites the path that the
            // previous test set.
            Environment.SetEnvironmentVariable("NDAVATAR_FRAMES", path);
            Boolean? finished = null;
            _control.Initialize(finish => finished = finish);
            // Stays null if finish has not been called by the time Initialize returns; the
            // nullable type keeps that case apart from a reported false.
            return finished;
        }

        // Each test ends with its helper gone, so that none reads the next test's messages.
        public void Dispose()
        {
            _control.Uninitialize();
            WaitFor(() => Helpers() == _helpersAtStart);
        }

        [Fact]
        public void InitializeStartsTheHelperAndReportsFinish()
        {
            Assert.True(Start("a"));
            Assert.True(WaitFor(() => Helpers() == _helpersAtStart + 1));
        }

        [Fact]
        public void EnableSwitchesTheWebcamAvatarOnAndOff()
        {
            Start("a", "b");
            _control.UpdateData();
            Thread.Sleep(200);
            // Two reads with a pause between them are expected to give null while Enable is still
            // off.
            Assert.Null(_control.UpdateData());

            _control.Enable = true;
            Assert.True(WaitFor(() => _control.UpdateData() != null));
            String first = _control.UpdateData();
            // The frames cycle, so a value other than first shows the data keeps changing while
            // enabled.
            Assert.True(WaitFor(() => _control.UpdateData() != first));

            // An answer asked for before the switch may still come once.
            _control.Enable = false;
            Thread.Sleep(100);
            _control.UpdateData();
            Thread.Sleep(100);
            // After both pauses any late answer has been consumed, so the value must then stay the
            // same over ten more reads.
            String last = _control.UpdateData();
            for (Int32 i = 0; i < 10; ++i)
            {
                Thread.Sleep(30);
                Assert.Equal(last, _control.UpdateData());
            }
        }

        [Fact]
        public void UpdateDataReturnsEachFrameExactlyAndKeepsItOverAnEmptyOne()
        {
            String longer = "head 10 5 0; smile 0.8";
            String shorter = "head 20 0 0";
            Start(longer, shorter, "");
            _control.Enable = true;

            List<String> seen = new List<String>();
            WaitFor(() =>
            {
                String data = _control.UpdateData();
                // Only changes are recorded. With frames longer, shorter and "", the expected
                // sequence is longer, shorter, longer, shorter: shorter must carry no leftover
                // characters from longer, and the empty line must not appear as a value of its
                // own.
                if (data != null && (seen.Count == 0 || seen[seen.Count - 1] != data))
                {
                    seen.Add(data);
                }
                return seen.Count == 4;
            });
            Assert.Equal(new[] { longer, shorter, longer, shorter }, seen);
        }

        [Fact]
        public void UninitializeMakesTheHelperQuit()
        {
            Start("a");
            // Initializing a second time must not start another helper; exactly one more than the
            // baseline is expected.
            _control.Initialize(finish => { });
            Assert.True(WaitFor(() => Helpers() == _helpersAtStart + 1));

            _control.Uninitialize();
            Assert.True(WaitFor(() => Helpers() == _helpersAtStart));
        }

        [Fact]
        public void EnviromentalParameterUtilAnswersWithErrorStates()
        {
            String name = "NDAvatarTestServer";
            // These calls share one server name and run in order, and each result depends on the
            // state the previous call left.
            Assert.Equal(EnviromentalParameterUtil.ErrorState.NotInitialized, EnviromentalParameterUtil.UpdateData(name));
            Assert.Equal(EnviromentalParameterUtil.ErrorState.OK, EnviromentalParameterUtil.Initialize(name, true));
            Assert.Equal(EnviromentalParameterUtil.ErrorState.AlreadyInitialized, EnviromentalParameterUtil.Initialize(name, false));
            Assert.Equal(EnviromentalParameterUtil.ErrorState.OK, EnviromentalParameterUtil.CloseWRParameterCache(name));
            Assert.Equal(EnviromentalParameterUtil.ErrorState.NotInitialized, EnviromentalParameterUtil.WriteData(name, "cache", new Byte[1], 1));
        }
    }
}
