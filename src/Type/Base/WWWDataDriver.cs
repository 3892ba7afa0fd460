/*
 * Fetches data over HTTP with UnityWebRequest and hands the reply, as text or as a decoded
 * Texture2D, to serialized UnityEvents and to public delegates. Inspector fields and the
 * SetParamater_ methods choose the method, form or query fields, headers and a raw body (a string,
 * bytes, or a file read first), and GetDataByHttp reads them when it builds each request. Fetches
 * run as coroutines whose handles are kept in two fields. GetDataLogic runs one fetch,
 * DataLogicLoop repeats fetches in the two looping modes, and StopDataLogic ends both. OnEnable
 * and SetDataUpdateInterval start fetching according to the refresh mode.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using DranoBex.Runtime.CustomEditor;

namespace DranoBex.Runtime.Type.Base
{
    using Coroutine = UnityEngine.Coroutine;
    /// <summary>
    /// No settings are cached, so a change made between fetches takes effect on the next request.
    /// </summary>
    public class WWWDataDriver : MonoBehaviour
    {
        [Rename("数据更新方法")]
        public dataRequestType m_dataRequestType;
        [Rename("数据更新地址")]
        public string url = "https://m.np.playstation.com/api/search/v1/universalSearch";
        [Rename("启用调试输出")]
        public bool enableDebug;
        [Rename("数据更新频率")]
        public dataUpdateIntervalType m_dataUpdateType = dataUpdateIntervalType.Manual;
        [Rename("指定时间间隔（秒）")]
        public int dataUpdateInterval = 5;
        [Rename("返回数据为图片"), Tooltip("启用后，返回数据将被解析为图片（Texture2D）")]
        public bool isImageResponse = false; // New toggle for image responses
        [Rename("上传内容")]
        public HTTP_UploadDataType httpUploadDataType = HTTP_UploadDataType.None;
        [Rename("Bytes 参数"), Tooltip("建议在发送前使用 SetParamater_Bytes 函数自定义")]
        public object uploadParamater = null;
        [Rename("表单参数 Form")]
        public List<FormParameter> formParameters = new List<FormParameter>();        //以表单形式提交
        [Space(5f), Rename("上传 表单 Form 参数")]
        public bool enableFormParameter = false;
        [Rename("请求头 Headers")]
        public List<HeaderParameter> headerParameters = new List<HeaderParameter>();   //以请求头形式提交
        [Rename("自定义 请求头 Headers 参数"), Space(5f)]
        public bool enableHeaderParameter = false;
        [Rename("HTTP请求类型"), Space(10f)]
        public HTTP_RequestType m_HTTPRequestType = HTTP_RequestType.POST;
        [Rename("上传内容格式（默认为JSON）")]
        public bool enableCustomContentType = false;
        [Rename("上传内容类型（默认为JSON）"), Space(10f)]
        public string customContentType = "application/json"; //以json格式提交
        [SerializeField, Rename("当获取到数据时执行的事件")]
        StringEvent onGetDataEvent;
        /// <summary>
        /// Each delegate runs after the matching UnityEvent, and a null delegate is skipped.
        /// </summary>
        public StringDelegate onGetDataDelegate;
        [SerializeField, Rename("当请求数据出错时执行的事件")]
        StringEvent onGetErrorDataEvent;
        public StringDelegate onGetErrorDataDelegate;
        [SerializeField, Rename("当获取到图片时执行的事件")]
        Texture2DEvent onGetImageEvent;  // 新增图片事件
        public Texture2DDelegate onGetImageDelegate;
        /// <summary>
        /// Handles of the running single fetch and loop; StopDataLogic stops them and sets them to
        /// null.
        /// </summary>
        public Coroutine dataLogicCoroutine;
        public Coroutine dataLogicLoopCoroutine;

        /// <summary>
        /// Calling LoopGetDataLogic here logs an error whenever the mode is not a looping one,
        /// including Manual and OnEnable.
        /// </summary>
        public virtual void OnEnable()
        {
            if (m_dataUpdateType == dataUpdateIntervalType.OnEnable)
            {
                GetDataLogic();
            }
            LoopGetDataLogic();
        }

        /// <summary>
        /// The list reference is stored, not copied, so later edits the caller makes to the same
        /// list change the fields of the next request.
        /// </summary>
        public virtual void SetParamater_Form(List<FormParameter> customFom)
        {
            enableFormParameter = true;
            formParameters = customFom;
        }

        public virtual void SetParamater_Header(List<HeaderParameter> customFom)
        {
            enableHeaderParameter = true;
            headerParameters =customFom;
        }

        /// <summary>
        /// For POST the string is sent as a UTF-8 body with contentType; for GET it is URL-escaped
        /// and appended as the json query parameter, and contentType is not used.
        /// </summary>
        public virtual void SetParamater_String(string customString, string contentType = "application/json")
        {
            httpUploadDataType = HTTP_UploadDataType.String;
            uploadParamater = customString;
            enableCustomContentType = true;
            customContentType = contentType;
        }

        /// <summary>
        /// An empty path returns without changing any setting. For POST the path is first fetched
        /// with UnityWebRequest.Get, and that data becomes the body.
        /// </summary>
        public virtual void SetParamater_FilePath(string customFilePath, string contentType = "application/octet-stream")
        {
            if (string.IsNullOrEmpty(customFilePath))
                return;

            httpUploadDataType = HTTP_UploadDataType.LocalFile;
            uploadParamater = customFilePath;
            enableCustomContentType = true;
            customContentType = contentType;
        }

        /// <summary>
        /// Unlike the other setters, contentType has no default. Null or empty bytes leave every
        /// setting unchanged.
        /// </summary>
        public virtual void SetParamater_Bytes(byte[] customBytes, string contentType)
        {
            if (customBytes == null || customBytes.Length == 0)
            {
                Debug.Log("Byte array is null or empty");
                return;
            }

            httpUploadDataType = HTTP_UploadDataType.Bytes;
            uploadParamater = customBytes;
            enableCustomContentType = true;
            customContentType = contentType;
        }

        /// <summary>
        /// Only TimeInterval and endlessLoop restart a loop; TimeInterval also restarts when only the
        /// interval changes. newInterval is ignored for other modes.
        /// </summary>
        public virtual void SetDataUpdateInterval(dataUpdateIntervalType newUpdateType, int newInterval = 5)
        {
            // Example: in TimeInterval mode at 5 seconds, calling with (TimeInterval, 10) passes
            // this check, stops the running loop, stores 10 and starts a new loop; calling with
            // (Manual) stops all fetching and starts nothing.
            if(m_dataUpdateType == newUpdateType && (newUpdateType != dataUpdateIntervalType.TimeInterval || dataUpdateInterval == newInterval))
            {
                Debug.Log("新的更新频率与当前相同，则无需处理");
                return;
            }
            // Stopping first keeps an old loop from running on under the new mode.
            StopDataLogic();
            m_dataUpdateType = newUpdateType;
            if (newUpdateType == dataUpdateIntervalType.TimeInterval)
            {
                dataUpdateInterval = newInterval;
            }
            if (newUpdateType == dataUpdateIntervalType.TimeInterval || newUpdateType == dataUpdateIntervalType.endlessLoop)
            {
                LoopGetDataLogic();
            }
        }

        /// <summary>
        /// StopDataLogic also ends a running loop, so a manual fetch in a looping mode stops the
        /// repeating until LoopGetDataLogic runs again.
        /// </summary>
        public void GetDataLogic()
        {
            StopDataLogic();
            dataLogicCoroutine = StartCoroutine(GetData());
        }

        public void LoopGetDataLogic()
        {
            // Runs only in the looping modes; other modes just log an error and leave running
            // coroutines alone.
            if(m_dataUpdateType == dataUpdateIntervalType.TimeInterval || m_dataUpdateType == dataUpdateIntervalType.endlessLoop)
            {
                StopDataLogic();
                dataLogicLoopCoroutine = StartCoroutine(DataLogicLoop());
            }
            else
            {
                Debug.LogError("当前更新逻辑并非循环模式");
            }
        }

        /// <summary>
        /// Yielding the fetch coroutine makes each pass wait until the request has finished, so
        /// requests never overlap. In endlessLoop the next request starts right after the previous
        /// one ends.
        /// </summary>
        private IEnumerator DataLogicLoop()
        {
            while (true)
            {
                // The handle can still point to an earlier fetch, for example one started by
                // GetDataLogic, and stopping it keeps only one request active.
                if (dataLogicCoroutine != null)
                {
                    StopCoroutine(dataLogicCoroutine);
                    dataLogicCoroutine = null;
                }

                dataLogicCoroutine = StartCoroutine(GetData());
                yield return dataLogicCoroutine;
                // The mode is checked on every pass, so a mode changed directly on the field
                // changes whether the loop waits.
                if (m_dataUpdateType == dataUpdateIntervalType.TimeInterval)
                {
                    // Realtime wait, so it is not affected by Time.timeScale.
                    yield return new WaitForSecondsRealtime(dataUpdateInterval);
                }
            }
        }

        /// <summary>
        /// 停止当前的数据获取
        /// </summary>
        public void StopDataLogic()
        {
            // Stops both the single fetch and the loop, and does nothing when both handles are
            // null.
            if (dataLogicCoroutine != null)
            {
                StopCoroutine(dataLogicCoroutine);
                dataLogicCoroutine = null;
            }
            if (dataLogicLoopCoroutine != null)
            {
                StopCoroutine(dataLogicLoopCoroutine);
                dataLogicLoopCoroutine = null;
            }
        }

        /// <summary>
        /// Any request type other than UnityWebRequest completes after one frame without sending
        /// anything. The request is stepped inside this coroutine, so stopping dataLogicCoroutine
        /// stops it too.
        /// </summary>
        private IEnumerator GetData()
        {
            if (m_dataRequestType == dataRequestType.UnityWebRequest)
            {
                var http = GetDataByHttp();
                while (http.MoveNext()) yield return http.Current;
            }
            else
            {
                yield return null;
            }
        }

        protected virtual IEnumerator GetDataByHttp()
        {
            // A local copy, so GET query parameters are not added again on the next request.
            string GetUrl = url;
            WWWForm form = new WWWForm();
            #region POST 参数 与 GET 参数、上传方式设置
            switch (m_HTTPRequestType)
            {
                case HTTP_RequestType.POST:
                    #region POST Form 参数
                    // Fields go into a WWWForm, which UnityWebRequest.Post sends as a form-encoded
                    // body.
                    if (enableFormParameter && formParameters.Count > 0)
                    {
                        for (int i = 0; i < formParameters.Count; i++)
                        {
                            if (string.IsNullOrEmpty(formParameters[i].key) || string.IsNullOrEmpty(formParameters[i].value))
                            {
                                Debug.Log(string.Format("有表单参数为空，已跳过，请检查 序号={0}", i));
                                continue;
                            }
                            form.AddField(formParameters[i].key, formParameters[i].value);
                        }
                    }
                    break;
                #endregion
                case HTTP_RequestType.GET:
                    #region GET 表单 Form 参数
                    if (enableFormParameter && formParameters.Count > 0)
                    {
                        // Keys and values are URL-escaped. A skipped empty pair can still leave a
                        // trailing & when it is not the last entry.
                        GetUrl = GetUrl + (GetUrl.Contains("?") ? "&" : "?");
                        // Example: with base url "base", fields a=1 and b=2 give "base?a=1&b=2";
                        // if the url already contains "?", the fields follow an "&".
                        for (int i = 0; i < formParameters.Count; i++)
                        {
                            if (string.IsNullOrEmpty(formParameters[i].key) || string.IsNullOrEmpty(formParameters[i].value))
                            {
                                Debug.Log(string.Format("有表单参数为空，已跳过，请检查 序号={0}", i));
                                continue;
                            }
                            GetUrl = GetUrl + UnityWebRequest.EscapeURL(formParameters[i].key) + "=" + UnityWebRequest.EscapeURL(formParameters[i].value);
                            if(i < formParameters.Count - 1)
                            {
                                GetUrl = GetUrl + "&";
                            }
                        }
                    }
                    #endregion
                    #region GET 长字符串参数
                    if(httpUploadDataType == HTTP_UploadDataType.String)
                    {
                        Debug.Log("GET请求不支持长字符串参数，如果是简单的JSON参数，建议去填写表单参数");
                        Debug.Log("目前只考虑到了GET-JSON的情况，如果有特殊请求，进行反馈后添加");
                        // The cast needs uploadParamater to hold a string. With the escaped value
                        // "v", the url gets "json=v" after "?" or "&".
                        string data = UnityWebRequest.EscapeURL((string)uploadParamater);
                        GetUrl = GetUrl + (GetUrl.Contains("?") ? "&" : "?") + "json=" + data;
                    }
                    #endregion
                    else if (httpUploadDataType != HTTP_UploadDataType.None)
                    {
                        Debug.Log("其他均不支持，如有特殊情况请联系补充");
                    }
                    break;
            }
            #endregion
            // POST uses the unmodified url; GET uses the url carrying the query string.
            using (UnityWebRequest request = m_HTTPRequestType == HTTP_RequestType.GET ? UnityWebRequest.Get(GetUrl) : UnityWebRequest.Post(url, form))
            {
                #region 请求头参数
                // Headers with an empty key or value are skipped without a log.
                if (enableHeaderParameter && headerParameters.Count > 0)
                {
                    foreach (var item in headerParameters)
                    {
                        if (string.IsNullOrEmpty(item.key) || string.IsNullOrEmpty(item.value))
                        {
                            continue;
                        }
                        request.SetRequestHeader(item.key, item.value);
                    }
                }
                #endregion

                if (m_HTTPRequestType == HTTP_RequestType.POST)
                {
                    #region 自定义长字符串参数处理
                    // A raw body replaces the upload handler that Post created for the form, so
                    // form fields are not sent when a string, bytes or file body is attached.
                    if (httpUploadDataType == HTTP_UploadDataType.String)
                    {
                        string jsonData = (string)uploadParamater;
                        // An empty string keeps the form body and sets no Content-Type.
                        if (!string.IsNullOrEmpty(jsonData))
                        {
                            request.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(jsonData));
                            request.SetRequestHeader("Content-Type", customContentType);
                        }
                    }
                    #endregion
                    #region 自定义Bytes文件类型参数处理
                    if (httpUploadDataType == HTTP_UploadDataType.Bytes)
                    {
                        // The cast needs uploadParamater to hold a byte[].
                        byte[] data = (byte[])uploadParamater;
                        if (data != null && data.Length > 0)
                        {
                            request.uploadHandler = new UploadHandlerRaw(data);
                            request.SetRequestHeader("Content-Type", customContentType);
                        }
                    }
                    #endregion
                    #region 自定义本地文件类型
                    else if (httpUploadDataType == HTTP_UploadDataType.LocalFile)
                    {
                        string filePath = (string)uploadParamater;
                        if (!string.IsNullOrEmpty(filePath))
                        {
                            // The file is read by its own request, which finishes before the main
                            // request is sent.
                            using (UnityWebRequest file_request = UnityWebRequest.Get(filePath))
                            {
                                yield return file_request.SendWebRequest();
                                if (file_request.result != UnityWebRequest.Result.Success)
                                {
                                    // The three-argument call selects the Texture2D-and-message
                                    // overload, so listeners get the read error. yield break means
                                    // the main request is never sent.
                                    EventLogic(null, file_request.error, true);
                                    yield break;
                                }
                                request.uploadHandler = new UploadHandlerRaw(file_request.downloadHandler.data);
                                request.SetRequestHeader("Content-Type", customContentType);
                            }
                        }
                    }
                    #endregion
                }

                yield return request.SendWebRequest();
                // Any of these three results counts as failure and reports request.error; every
                // other result after completion is handled as a reply.
                if (request.result == UnityWebRequest.Result.ProtocolError ||
                        request.result == UnityWebRequest.Result.ConnectionError ||
                        request.result == UnityWebRequest.Result.DataProcessingError)
                {
                    if (enableDebug)
                    {
                        Debug.LogError(request.downloadHandler.text);
                    }
                    EventLogic(null, request.error, true);
                }
                else
                {
                    // 如果返回的是图片，则解析为Texture2D并触发相关事件
                    if (isImageResponse)
                    {
                        // The 2×2 size is only a starting size; LoadImage resizes the texture to
                        // the decoded image and returns false if the bytes cannot be decoded as an
                        // image.
                        Texture2D texture = new Texture2D(2, 2);
                        if (texture.LoadImage(request.downloadHandler.data))
                        {
                            if (enableDebug)
                            {
                                Debug.Log("成功解析图片数据");
                            }
                            EventLogic(texture);
                        }
                        else
                        {
                            if (enableDebug)
                            {
                                Debug.LogError("无法解析为图片数据");
                            }
                            // Goes to the message overload, so listeners get this text, not the
                            // fixed text of the two-argument Texture2D overload.
                            EventLogic(null,"无法解析为图片数据",true);
                        }
                    }
                    // 如果不是图片，则继续处理字符串数据
                    else
                    {
                        if (enableDebug)
                        {
                            Debug.Log(this.name + ":" + request.downloadHandler.text);
                        }
                        // The whole body text goes to the data listeners with no parsing.
                        EventLogic(request.downloadHandler.text);
                    }
                }
            }
        }

        /// <summary>
        /// Raises the string event and delegate; with isError true, data goes to the error
        /// listeners.
        /// </summary>
        public virtual void EventLogic(string data, bool isError = false)
        {
            if (isError)
            {
                onGetErrorDataEvent?.Invoke(data);
                onGetErrorDataDelegate?.Invoke(data);
            }
            else
            {
                onGetDataEvent?.Invoke(data);
                onGetDataDelegate?.Invoke(data);
            }
        }

        /// <summary>
        /// On error, listeners get a fixed message, and the texture argument is ignored.
        /// </summary>
        public virtual void EventLogic(Texture2D texture, bool isError = false)
        {
            if (isError)
            {
                onGetErrorDataEvent?.Invoke("图片解析失败");
                onGetErrorDataDelegate?.Invoke("图片解析失败");
            }
            else
            {
                onGetImageEvent?.Invoke(texture);
                onGetImageDelegate?.Invoke(texture);
            }
        }

        /// <summary>
        /// Same as the Texture2D overload, except that errorMessage is passed to the error
        /// listeners. GetDataByHttp uses it for file-read, request and image-decode failures.
        /// </summary>
        public virtual void EventLogic(Texture2D texture,string errorMessage, bool isError = false)
        {
            if (isError)
            {
                onGetErrorDataEvent?.Invoke(errorMessage);
                onGetErrorDataDelegate?.Invoke(errorMessage);
            }
            else
            {
                onGetImageEvent?.Invoke(texture);
                onGetImageDelegate?.Invoke(texture);
            }
        }
    }

}
