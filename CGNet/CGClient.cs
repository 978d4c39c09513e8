/*
 * Keeps a table of media sessions keyed by small random integer ids, and routes each call for a
 * session id to the CGMDI object that owns that session. CreateTDSession must run first. It builds
 * the CGMDI and, only if that succeeds, stores it under a fresh id that later calls pass back in.
 * Every other instance method looks the id up, and when the id is absent it does nothing or
 * returns a fixed default (-1, false, 0 or an empty context) instead of throwing. Progress
 * callbacks flow the other way, from the CGMDI event through TranscodeStateChanged to the caller's
 * handler, and Dispose closes every stored session.
 */
using System;
using System.Collections.Generic;
using ValvoVio.Client.CGStream;
using ValvoVio.Common;

namespace CGNet
{
    public class CGClient : IDisposable
    {
        // 维护一个当前任务的字典
        Dictionary<int, CGMDI> InputFileDic = new Dictionary<int, CGMDI>();
        /// <summary>
        /// Returns either a new session id in 1..9999 or the CGMDI result when that result is
        /// negative, so callers can tell failure by its sign. For example, a CGMDI result of -3
        /// comes back as -3 and nothing is stored. A CGMDI result of 0 counts as success.
        /// </summary>
        public int CreateTDSession(string inputUrl,bool reconnect)
        {
            CGMDI cgMDI = new CGMDI();

            int iRes = cgMDI.CreateTDSession(inputUrl, reconnect);
            if (iRes >= 0)
            {
                // The id is drawn only after the session has opened, so a failed attempt leaves
                // the dictionary untouched.
                int returnValue = GetNewValue();
                InputFileDic.Add(returnValue,cgMDI);
                return returnValue;
            }

            return iRes;
            
        }

        /// <summary>
        /// For an unknown session id, the three Add methods return -1 without calling CGMDI at all.
        /// </summary>
        public int AddNewSource(int sessionId, string newSourceUrl, bool reconnect)
        {
            int iRes = -1;
           
            if (InputFileDic.ContainsKey(sessionId))
            {
                CGMDI temp = InputFileDic[sessionId];
                iRes= temp.AddNewSource(newSourceUrl, reconnect);
            }
            return iRes;
        }

        public int AddNewSink(int sessionId, string outputFile, string suffix, int outputIndex, string option)
        {
            int iRes = -1;
            if (InputFileDic.ContainsKey(sessionId))
            {
                CGMDI temp = InputFileDic[sessionId];
                iRes= temp.AddNewSink(outputFile, suffix, outputIndex, option);
            }
            return iRes;
        }

         /// <summary>
         /// Unlike AddNewSink, this one also passes a sourceIndex, which is the same pair of
         /// indexes that CloseSingleSink takes.
         /// </summary>
         public int AddNewSingleSink(int sessionId, string outputFile, string suffix, int sourceIndex, int outputIndex, string option)
        {
            int iRes = -1;
            if (InputFileDic.ContainsKey(sessionId))
            {
                CGMDI temp = InputFileDic[sessionId];
                iRes= temp.AddNewSingleSink(outputFile, suffix, sourceIndex, outputIndex, option);
            }
            return iRes;
        }

        /// <summary>
        /// Void methods such as this one skip unknown session ids without any signal, so the caller
        /// cannot tell whether anything was closed.
        /// </summary>
        public void CloseSink(int sessionId, int outputIndex)
        {
            if (InputFileDic.ContainsKey(sessionId))
            {
                CGMDI temp = InputFileDic[sessionId];
                temp.CloseSink(outputIndex);
            }
        }

        public void CloseSingleSink(int sessionId, int sourceIndex, int outputIndex)
        {
            if (InputFileDic.ContainsKey(sessionId))
            {
                CGMDI temp = InputFileDic[sessionId];
                temp.CloseSingleSink(sourceIndex, outputIndex);
            }
        }
        public int Play(int sessionId,IntPtr handle, string inputFileName, string inputFileSub)
        {
            return 0;
        }

        /// <summary>
        /// Forwards every state to the caller's handler, because the closed/end branch and the
        /// other branch make the same call. A null handler drops the event.
        /// </summary>
        void TranscodeStateChanged(System.Action<TranscodeEventArgs> eventHandler, TranscodeEventArgs arg)
        {
            if (eventHandler!=null)
            {
                if (arg.state == TranscodeState.STATE_CLOSED || arg.state==TranscodeState.STATE_END)
                {
                    // 回调出去
                    eventHandler(arg);
                }
                else
                {
                     // 回调出去
                    eventHandler(arg);
                }
            }
        }
        /// <summary>
        /// Each call adds one more subscription to the session's event, so registering twice for
        /// the same id makes the handler run twice per state change, and no matching removal exists
        /// here. The sender is dropped, and only the event args reach the handler. Returns false
        /// when the id is unknown.
        /// </summary>
        public bool RegisterProgressHandler(int sessionId, System.Action<TranscodeEventArgs> eventHandler)
        {
            bool bRes = false;
            if (InputFileDic.ContainsKey(sessionId))
            {
                CGMDI temp = InputFileDic[sessionId];

                // 每个任务回调到自己的处理函数
                temp.transcodeStateChanged += (sender, arg) => TranscodeStateChanged(eventHandler, arg);
                bRes = true;
            }
            return bRes;
        }

        public bool SetVideoIndex(int sessionId, int videoIndex)
        {
            bool bRes = false;
            if (InputFileDic.ContainsKey(sessionId))
            {
                CGMDI temp = InputFileDic[sessionId];
                bRes = temp.SetVideoIndex(videoIndex);
            }
            return bRes;
        }

        public bool SetAudioIndex(int sessionId, int audioIndex)
        {
            bool bRes = false;
            if (InputFileDic.ContainsKey(sessionId))
            {
                CGMDI temp = InputFileDic[sessionId];
                bRes = temp.SetAudioIndex(audioIndex);
            }
            return bRes;
        }

        public void Pause(int sessionId)
        {
            if (InputFileDic.ContainsKey(sessionId))
            {
                CGMDI temp = InputFileDic[sessionId];
                temp.Pause();
            }
        }

        public void Resume(int sessionId)
        {
            if (InputFileDic.ContainsKey(sessionId))
            {
                CGMDI temp = InputFileDic[sessionId];
                temp.Resume();
            }
        }

        /// <summary>
        /// This overload passes outputIndex through to the matching CGMDI Pause overload instead of
        /// pausing the session as a whole.
        /// </summary>
        public void Pause(int sessionId,int outputIndex)
        {
            if (InputFileDic.ContainsKey(sessionId))
            {
                CGMDI temp = InputFileDic[sessionId];
                temp.Pause(outputIndex);
            }
        }

        public void Resume(int sessionId, int outputIndex)
        {
            if (InputFileDic.ContainsKey(sessionId))
            {
                CGMDI temp = InputFileDic[sessionId];
                temp.Resume(outputIndex);
            }
        }
         
        public static float GetVersion(int sessionId)
        {
            return CGMDI.GetVersion();
        }

        /// <summary>
        /// An unknown id reports 0, which looks the same to the caller as a CGMDI state of 0.
        /// </summary>
        public int GetState(int sessionId)
        {
            int iRes = 0;
            if(InputFileDic.ContainsKey(sessionId))
            {
                CGMDI temp = InputFileDic[sessionId];
                iRes = temp.GetTranscodeState();
            }
            return iRes;
        }
 
        /// <summary>
        /// Close asks CGMDI to shut the session but leaves its entry in the dictionary. The id
        /// therefore stays taken, GetNewValue will not hand it out again, and later calls with it
        /// still reach the closed CGMDI.
        /// </summary>
        public void Close(int sessionId)
        {
            if (InputFileDic.ContainsKey(sessionId))
            {
                CGMDI temp = InputFileDic[sessionId];
                temp.Close();
            }
        }

        public void CloseRender(int sessionId, int sourceIndex, IntPtr windowHandle)
        {
            if (InputFileDic.ContainsKey(sessionId))
            {
                CGMDI temp = InputFileDic[sessionId];
                temp.CloseRender(sourceIndex, windowHandle);
            }
        }

        /// <summary>
        /// Returns CGMDI's result for a known id, or -1 when the id is unknown.
        /// </summary>
        public int SaveNewRender(int sessionId, int sourceIndex, IntPtr windowHandle)
        {
            if (InputFileDic.ContainsKey(sessionId))
            {
                CGMDI temp = InputFileDic[sessionId];
               return temp.SaveNewRender(sourceIndex, windowHandle);
            }
            return -1;
        }

        public void SetVolume(int sessionId, int sourceIndex, IntPtr windowHandle, int value)
        {
            if (InputFileDic.ContainsKey(sessionId))
            {
                CGMDI temp = InputFileDic[sessionId];
                temp.SetVolume(sourceIndex, windowHandle,value);
            }
        }

        public void SavePicture(int sessionId, int sourceIndex, string picturePath)
        {
            if (InputFileDic.ContainsKey(sessionId))
            {
                CGMDI temp = InputFileDic[sessionId];
                temp.SavePicture(sourceIndex, picturePath);
            }
        }

        public void CloseRender(int sessionId,IntPtr windowHandle)
        {
            if (InputFileDic.ContainsKey(sessionId))
            {
                CGMDI temp = InputFileDic[sessionId];
                temp.CloseRender(windowHandle);
            }
        }

        public int SaveNewRender(int sessionId, IntPtr windowHandle)
        {
            if (InputFileDic.ContainsKey(sessionId))
            {
                CGMDI temp = InputFileDic[sessionId];
                return temp.SaveNewRender(windowHandle);
            }
            return -1;
        }

        public void SetVolume(int sessionId,IntPtr windowHandle, int value)
        {
            if (InputFileDic.ContainsKey(sessionId))
            {
                CGMDI temp = InputFileDic[sessionId];
                temp.SetVolume(windowHandle,value);
            }
        }


        /// <summary>
        /// For an unknown id, the caller gets a newly constructed CGContextArgs with its default
        /// values rather than null.
        /// </summary>
        public CGContextArgs GetContext(int sessionId, int sourceIndex)
        {
            CGContextArgs cgContext = new CGContextArgs();
            if (InputFileDic.ContainsKey(sessionId))
            {
                CGMDI temp = InputFileDic[sessionId];
                return temp.GetContext(sourceIndex);
            }
            return cgContext;
        }

        #region IDisposable 成员

        /// <summary>
        /// Only reads the dictionary while looping over it, so the enumeration is not disturbed.
        /// The entries stay in place after their sessions are closed.
        /// </summary>
        public void Dispose()
        {
            foreach (var item in InputFileDic)
            {
                int key = item.Key;
                if (InputFileDic.ContainsKey(key))
                {
                    CGMDI temp = InputFileDic[key];
                    temp.Close();
                }
            }
        }

        #endregion

        // 获取一个随机值，可以防止循环使用的时候，会覆盖原有的值
        private int GetNewValue()
        {
            int returnValue = 0;
            // A new Random is created on each call to this method.
            Random rdm = new Random();
            do 
            {
                // Next(1, 10000) excludes its upper bound, so ids run from 1 to 9999 and are all
                // positive, which keeps them apart from the negative failure codes CreateTDSession
                // returns. The loop draws again until it finds an id not already in the
                // dictionary.
                returnValue = rdm.Next(1, 10000);
            }while(InputFileDic.ContainsKey(returnValue));

            return returnValue;
        }
    }
}
