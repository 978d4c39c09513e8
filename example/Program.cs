/*
 * Drives a CGClient through one session from the command line, printing every state change through
 * the registered handler and the state after each step, then lists each ProfileClass member with
 * its number once the client is disposed.
 */
using System;
using System.IO;
using CGNet;
using CgNet.GL;

// Usage: dotnet run --project example -- INPUT OUTPUT
// Writes OUTPUT as .mp4 and a snapshot of source 0 beside it, pauses and resumes, then closes.
class Program
{
    static int Main(string[] args)
    {
        // Disposing the client at the end of this block closes its sessions, as the tests expect
        // of Dispose.
        using (CGClient client = new CGClient())
        {
            // A negative id means no session was opened; the tests expect -1 when the input file
            // does not exist.
            int session = client.CreateTDSession(args[0], false);
            if (session < 0)
            {
                Console.WriteLine("CreateTDSession failed: " + session);
                return 1;
            }
            client.RegisterProgressHandler(session, arg => Console.WriteLine("state: " + arg.state));
            Console.WriteLine("AddNewSink: " + client.AddNewSink(session, args[1], "mp4", 0, ""));
            // ChangeExtension swaps the output's extension, so an OUTPUT of clip.mp4 puts the
            // snapshot at clip.pbm beside it.
            client.SavePicture(session, 0, Path.ChangeExtension(args[1], "pbm"));
            client.Pause(session);
            Console.WriteLine("GetState after Pause: " + client.GetState(session));
            client.Resume(session);
            Console.WriteLine("GetState after Resume: " + client.GetState(session));
            Console.WriteLine("url: " + client.GetContext(session, 0).url);
            Console.WriteLine("version: " + CGClient.GetVersion(session));
        }
        foreach (ProfileClass profile in Enum.GetValues(typeof(ProfileClass)))
        {
            Console.WriteLine(profile + " = " + (int)profile);
        }
        return 0;
    }
}
