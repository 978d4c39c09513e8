/*
 * Checks CGClient's session-based calls: each test opens sessions on small text files in its own
 * temporary folder, drives them through sources, sinks, pause and resume, renders, snapshots and
 * contexts, and asserts the returned codes, the files written and the states reported. xUnit
 * builds a new instance for each test and disposes it afterwards, so every test gets a fresh
 * client and folder. Failures are expected to come back as -1, false, 0 or a null url rather than
 * as exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CgNet.GL;
using ValvoVio.Common;
using Xunit;

namespace CGNet.Tests
{
    public class CGClientTests : IDisposable
    {
        /// <summary>
        /// CreateTempSubdirectory makes a uniquely named folder under the temp path, so no two
        /// tests share input or output files.
        /// </summary>
        readonly string folder = Directory.CreateTempSubdirectory().FullName;
        readonly CGClient client = new CGClient();

        // Writes a small input file into the test's folder.
        string Input(string name, string text)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        public void Dispose()
        {
            // The client is disposed first so its sessions are closed before the recursive delete
            // removes their inputs and outputs.
            client.Dispose();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void OpensSessionAndAddsSource()
        {
            int session = client.CreateTDSession(Input("a.ts", "a"), false);
            // The first input takes source index 0, so the second source added to the same session
            // is expected at index 1.
            Assert.True(session > 0);
            Assert.Equal(1, client.AddNewSource(session, Input("b.ts", "b"), true));
            Assert.Equal(-1, client.AddNewSource(session, Path.Combine(folder, "none.ts"), false));
            Assert.Equal(-1, client.CreateTDSession(Path.Combine(folder, "none.ts"), false));
        }

        [Fact]
        public void WritesEachOutputFromItsSourceAndClosesIt()
        {
            int session = client.CreateTDSession(Input("a.ts", "first"), false);
            client.AddNewSource(session, Input("b.ts", "second"), false);
            string output = Path.Combine(folder, "out");
            // The output path has no extension; the suffix is appended, so out with mp4 gives
            // out.mp4 and out1 with mkv gives out1.mkv.
            Assert.Equal(0, client.AddNewSink(session, output, "mp4", 0, ""));
            Assert.Equal(0, client.AddNewSingleSink(session, output + "1", "mkv", 1, 1, ""));
            // Only sources 0 and 1 exist, so source index 2 is refused and no out2.mkv may appear.
            Assert.Equal(-1, client.AddNewSingleSink(session, output + "2", "mkv", 2, 2, ""));
            Assert.Equal("first", File.ReadAllText(output + ".mp4"));
            Assert.Equal("second", File.ReadAllText(output + "1.mkv"));
            Assert.False(File.Exists(output + "2.mkv"));
            // Adding an output is expected to leave the session in STATE_END.
            Assert.Equal((int)TranscodeState.STATE_END, client.GetState(session));

            // a closed output no longer takes Pause
            client.CloseSink(session, 0);
            client.CloseSingleSink(session, 1, 1);
            // With both outputs closed, Pause on output 0 or 1 finds nothing to pause, so the
            // state must stay STATE_END.
            client.Pause(session, 0);
            client.Pause(session, 1);
            Assert.Equal((int)TranscodeState.STATE_END, client.GetState(session));
        }

        [Fact]
        public void ProgressHandlerSeesEachStateChange()
        {
            int session = client.CreateTDSession(Input("a.ts", "a"), false);
            List<TranscodeState> seen = new List<TranscodeState>();
            // The handler is registered after CreateTDSession, so the session's first
            // STATE_RUNNING never reaches it.
            Assert.True(client.RegisterProgressHandler(session, arg => seen.Add(arg.state)));
            // a second session's handler sees only its own session
            List<TranscodeState> otherSeen = new List<TranscodeState>();
            client.RegisterProgressHandler(client.CreateTDSession(Input("b.ts", "b"), false), arg => otherSeen.Add(arg.state));
            client.Pause(session);
            Assert.Equal((int)TranscodeState.STATE_PAUSED, client.GetState(session));
            client.Resume(session);
            client.AddNewSink(session, Path.Combine(folder, "out"), "mp4", 3, "");
            // No output has index 4, so this Pause must raise no event and leave no entry in the
            // list checked below.
            client.Pause(session, 4);
            client.Pause(session, 3);
            client.Resume(session, 3);
            Assert.Equal((int)TranscodeState.STATE_RUNNING, client.GetState(session));
            client.Close(session);
            Assert.Equal((int)TranscodeState.STATE_CLOSED, client.GetState(session));
            // Trace: Pause gives PAUSED, Resume gives RUNNING, the sink gives END, Pause(4) gives
            // nothing, Pause(3) gives PAUSED, Resume(3) gives RUNNING and Close gives CLOSED.
            Assert.Equal(new[]
            {
                TranscodeState.STATE_PAUSED, TranscodeState.STATE_RUNNING, TranscodeState.STATE_END,
                TranscodeState.STATE_PAUSED, TranscodeState.STATE_RUNNING, TranscodeState.STATE_CLOSED
            }, seen);
            Assert.Empty(otherSeen);
        }

        [Fact]
        public void ChoosesStreamsRendersAndSavesSnapshot()
        {
            int session = client.CreateTDSession(Input("a.ts", "a"), false);
            Assert.True(client.SetVideoIndex(session, 0));
            Assert.False(client.SetAudioIndex(session, -1));
            IntPtr window = new IntPtr(7);
            Assert.Equal(0, client.SaveNewRender(session, window));
            // Source index 1 was never added, so a render on it is refused.
            Assert.Equal(-1, client.SaveNewRender(session, 1, window));
            // SetVolume and CloseRender return nothing, so this test only checks that they run
            // without throwing.
            client.SetVolume(session, window, 50);
            client.CloseRender(session, window);
            string picture = Path.Combine(folder, "shot.pbm");
            // Source 1 does not exist, so no picture file may be written for it.
            client.SavePicture(session, 1, picture);
            Assert.False(File.Exists(picture));
            client.SavePicture(session, 0, picture);
            Assert.True(File.Exists(picture));
        }

        [Fact]
        public void ContextGivesTheSourceUrl()
        {
            string second = Input("b.ts", "b");
            int session = client.CreateTDSession(Input("a.ts", "a"), false);
            client.AddNewSource(session, second, false);
            Assert.Equal(second, client.GetContext(session, 1).url);
            // Index 2 is past the two sources, so the context comes back with a null url instead
            // of throwing.
            Assert.Null(client.GetContext(session, 2).url);
        }

        [Fact]
        public void DisposeClosesEverySession()
        {
            int first = client.CreateTDSession(Input("a.ts", "a"), false);
            int second = client.CreateTDSession(Input("b.ts", "b"), false);
            // Dispose runs here and again in the class's own Dispose, so a second call must be
            // harmless, and GetState must still answer afterwards.
            client.Dispose();
            Assert.Equal((int)TranscodeState.STATE_CLOSED, client.GetState(first));
            Assert.Equal((int)TranscodeState.STATE_CLOSED, client.GetState(second));
        }

        // Ids start at 1, so 0 names no session.
        [Fact]
        public void UnknownSessionIsAnsweredEmpty()
        {
            string output = Path.Combine(folder, "out");
            Assert.Equal(-1, client.AddNewSource(0, Input("a.ts", "a"), false));
            Assert.Equal(-1, client.AddNewSink(0, output, "mp4", 0, ""));
            Assert.Equal(-1, client.SaveNewRender(0, IntPtr.Zero));
            Assert.False(client.RegisterProgressHandler(0, arg => { }));
            Assert.False(client.SetVideoIndex(0, 0));
            // No TranscodeState member is 0, since STATE_RUNNING starts at 1, so 0 here stands for
            // no state.
            Assert.Equal(0, client.GetState(0));
            Assert.Null(client.GetContext(0, 0).url);
            Assert.False(File.Exists(output + ".mp4"));
        }

        [Fact]
        public void ProfileClassKeepsCgGlValues()
        {
            // These numbers are pinned, so renumbering or reordering the enum makes this test
            // fail.
            Assert.Equal(8, (int)ProfileClass.Vertex);
            Assert.Equal(9, (int)ProfileClass.Fragment);
            Assert.Equal(10, (int)ProfileClass.Geometry);
            Assert.Equal(11, (int)ProfileClass.TessellationControl);
            Assert.Equal(12, (int)ProfileClass.TessellationEvaluation);
        }
    }
}
