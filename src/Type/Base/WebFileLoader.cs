/*
 * Loads text through UnityWebRequest, either at once or through a queue of steps. AddLoadStep only
 * enqueues a step, and ExcuteStep starts the next one. Each queued step's completion callback
 * calls ExcuteStep again, so one call drains the queue one file at a time. The static
 * LoadFileCoroutine does the request for both paths and runs doAnyway after the success or error
 * callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace DranoBex.Runtime.Type.Base
{
    using Coroutine = UnityEngine.Coroutine;
    public class WebFileLoader : MonoBehaviour
    {
        public bool enableDebug = true;
        Queue<CoroutineStruct> coroutineQueue = new Queue<CoroutineStruct>();
        Coroutine runningCoroutine;
        public void AddLoadStep(string relativePath, Action<string> onComplete, Action<string> onError)
        {
            // The step's doAnyway starts as null, and the CoroutineStruct constructor adds the
            // call that runs the next step. The path is passed to the request as given, with no
            // StreamingAssets prefix.
            var step = new CoroutineStruct(this, relativePath, onComplete, onError, default);
            coroutineQueue.Enqueue(step);
        }
        public void ExcuteStep()
        {
            // A step that is still running is stopped, so its callbacks and doAnyway never fire.
            if (runningCoroutine != null)
            { StopCoroutine(runningCoroutine); runningCoroutine = null; }

            if (coroutineQueue.Count > 0)
            {
                var step = coroutineQueue.Dequeue();
                runningCoroutine = StartCoroutine(step.LoadFileCoroutine());
            }
        }
        public void DirectlyLoadFileRelative(string relativePath, Action<string> onComplete, Action<string> onError, Action doAnyway)
        {
            // Trimming both sides leaves exactly one slash at the join: a root ending in / plus
            // /a.txt gives root/a.txt.
            string fullPath = Application.streamingAssetsPath.TrimEnd('/') + "/" + relativePath.TrimStart('/');

            StartCoroutine(LoadFileCoroutine(fullPath, onComplete, onError, doAnyway));
        }
        public void DirectlyLoadFile(string absolutePathname, Action<string> onComplete, Action<string> onError, Action doAnyway)
        {

            StartCoroutine(LoadFileCoroutine(absolutePathname, onComplete, onError, doAnyway));
        }

        static IEnumerator LoadFileCoroutine(string absolutePathname, Action<string> onComplete, Action<string> onError, Action doAnyway)
        {
            Debug.Log("读取文件：" + absolutePathname);

            using (UnityWebRequest request = UnityWebRequest.Get(absolutePathname))
            {
                yield return request.SendWebRequest();

                // An exception thrown by onComplete or onError is logged, and finally still runs
                // doAnyway, so a failing callback does not stop the queue.
                try
                {
                    if (request.result == UnityWebRequest.Result.Success)
                    {
                        onComplete?.Invoke(request.downloadHandler.text);
                        Debug.Log($"文件读取成功：{absolutePathname}");
                    }
                    else
                    {
                        onError?.Invoke(request.error);
                        Debug.LogError($"文件读取失败：{absolutePathname}");
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError($"文件读取时发生错误：{ex.Message}");
                }
                finally
                {
                    doAnyway?.Invoke();
                }
            }
        }

        public struct CoroutineStruct
        {
            public WebFileLoader parent;
            public string relativePath;
            public Action<string> onComplete, onError;
            public Action doAnyway;

            public CoroutineStruct(WebFileLoader parent, string relativePath, Action<string> onComplete, Action<string> onError, Action doAnyway)
            {
                this.parent = parent;
                this.relativePath = relativePath;
                this.onComplete = onComplete;
                this.onError = onError;
                this.doAnyway = doAnyway;
                // Added after the caller's handler. Whether it logs depends on enableDebug at the
                // moment the error happens.
                this.onError += (str) => { if (parent.enableDebug) Debug.Log("web文件" + relativePath + "读取失败:" + str); };
                this.doAnyway += CompleteAny;
            }
            void CompleteAny()
            {
                onComplete = null;
                onError = null;
                // Starting the next step from here is what chains the queue.
                parent.ExcuteStep();
            }
            public IEnumerator LoadFileCoroutine()
            {
                return WebFileLoader.LoadFileCoroutine(relativePath, onComplete, onError, doAnyway);
            }
        }
    }
}
