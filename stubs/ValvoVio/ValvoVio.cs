// Plain stand-in for the ValvoVio CGStream engine, the maker's native transcoder and renderer,
// which can't be had here. It reads local files only: an output is a plain copy of its source's
// bytes, a snapshot is a blank placeholder picture, and nothing is decoded or drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ValvoVio.Common;

namespace ValvoVio.Common
{
    public enum TranscodeState
    {
        STATE_RUNNING = 1,
        STATE_PAUSED,
        STATE_END,
        STATE_CLOSED
    }

    public class TranscodeEventArgs : EventArgs
    {
        public TranscodeState state;
    }

    public class CGContextArgs
    {
        public string url;
    }
}

namespace ValvoVio.Client.CGStream
{
    public delegate void TranscodeStateChanged(object sender, TranscodeEventArgs arg);

    public class CGMDI
    {
        public event TranscodeStateChanged transcodeStateChanged;

        TranscodeState state;
        int videoIndex;
        int audioIndex;
        // source urls by source index
        List<string> sources = new List<string>();
        // outputs as (source index, output index)
        HashSet<(int, int)> sinks = new HashSet<(int, int)>();
        // volume of each render, by (source index, window handle)
        Dictionary<(int, IntPtr), int> renders = new Dictionary<(int, IntPtr), int>();

        public static float GetVersion()
        {
            return 1.0f;
        }

        public int CreateTDSession(string url, bool reconnect)
        {
            int index = AddNewSource(url, reconnect);
            if (index >= 0)
            {
                SetState(TranscodeState.STATE_RUNNING);
            }
            return index;
        }

        // Only local files are read, so reconnect changes nothing.
        public int AddNewSource(string url, bool reconnect)
        {
            if (!File.Exists(url))
            {
                return -1;
            }
            sources.Add(url);
            return sources.Count - 1;
        }

        public int AddNewSink(string outputFile, string suffix, int outputIndex, string option)
        {
            return AddNewSingleSink(outputFile, suffix, 0, outputIndex, option);
        }

        // The option is accepted and not interpreted.
        public int AddNewSingleSink(string outputFile, string suffix, int sourceIndex, int outputIndex, string option)
        {
            if (!HasSource(sourceIndex))
            {
                return -1;
            }
            File.Copy(sources[sourceIndex], Path.ChangeExtension(outputFile, suffix), true);
            sinks.Add((sourceIndex, outputIndex));
            SetState(TranscodeState.STATE_END);
            return 0;
        }

        public void CloseSink(int outputIndex)
        {
            sinks.Remove((0, outputIndex));
        }

        public void CloseSingleSink(int sourceIndex, int outputIndex)
        {
            sinks.Remove((sourceIndex, outputIndex));
        }

        public bool SetVideoIndex(int index)
        {
            if (index >= 0)
            {
                videoIndex = index;
            }
            return index >= 0;
        }

        public bool SetAudioIndex(int index)
        {
            if (index >= 0)
            {
                audioIndex = index;
            }
            return index >= 0;
        }

        public void Pause()
        {
            SetState(TranscodeState.STATE_PAUSED);
        }

        public void Resume()
        {
            SetState(TranscodeState.STATE_RUNNING);
        }

        public void Pause(int outputIndex)
        {
            if (HasOutput(outputIndex))
            {
                Pause();
            }
        }

        public void Resume(int outputIndex)
        {
            if (HasOutput(outputIndex))
            {
                Resume();
            }
        }

        public int GetTranscodeState()
        {
            return (int)state;
        }

        public void Close()
        {
            sinks.Clear();
            renders.Clear();
            SetState(TranscodeState.STATE_CLOSED);
        }

        public int SaveNewRender(IntPtr handle)
        {
            return SaveNewRender(0, handle);
        }

        public int SaveNewRender(int sourceIndex, IntPtr handle)
        {
            if (!HasSource(sourceIndex))
            {
                return -1;
            }
            renders[(sourceIndex, handle)] = 100;
            return 0;
        }

        public void SetVolume(IntPtr handle, int value)
        {
            SetVolume(0, handle, value);
        }

        public void SetVolume(int sourceIndex, IntPtr handle, int value)
        {
            if (renders.ContainsKey((sourceIndex, handle)))
            {
                renders[(sourceIndex, handle)] = value;
            }
        }

        public void CloseRender(IntPtr handle)
        {
            CloseRender(0, handle);
        }

        public void CloseRender(int sourceIndex, IntPtr handle)
        {
            renders.Remove((sourceIndex, handle));
        }

        // No frame is decoded: a 1x1 blank picture (plain PBM) stands for the snapshot.
        public void SavePicture(int sourceIndex, string path)
        {
            if (HasSource(sourceIndex))
            {
                File.WriteAllText(path, "P1\n1 1\n0\n");
            }
        }

        public CGContextArgs GetContext(int sourceIndex)
        {
            CGContextArgs context = new CGContextArgs();
            if (HasSource(sourceIndex))
            {
                context.url = sources[sourceIndex];
            }
            return context;
        }

        bool HasSource(int sourceIndex)
        {
            return sourceIndex >= 0 && sourceIndex < sources.Count;
        }

        bool HasOutput(int outputIndex)
        {
            return sinks.Any(s => s.Item2 == outputIndex);
        }

        void SetState(TranscodeState newState)
        {
            state = newState;
            transcodeStateChanged?.Invoke(this, new TranscodeEventArgs { state = newState });
        }
    }
}
