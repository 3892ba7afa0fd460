/*
 * Sends a configurable HTTP request from a Unity MonoBehaviour and passes the result to serialized
 * UnityEvents and to plain delegates. Setter methods store the upload kind, payload and content
 * type in shared fields. GetDataLogic runs one request as a coroutine, while LoopGetDataLogic
 * repeats it, waiting dataUpdateInterval seconds between cycles in TimeInterval mode.
 * GetDataByHttp builds the query string or form, attaches headers and a raw body, sends, and
 * routes text, a decoded Texture2D or an error message through the EventLogic overloads.
 * DataSourceApi turns an object's fields into the form and header lists the setters accept.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using DranoBex.Runtime.CustomEditor;

namespace DranoBex.Runtime.Type.DataSource
{
    using Coroutine = UnityEngine.Coroutine;
    /// <summary>
    /// 数据请求基类
    /// </summary>
    public class DataSourceBase : MonoBehaviour
    {
        #region 配置数据源
        /// <summary>
        /// The member name is copied verbatim into UnityWebRequest.method, so each name is sent as
        /// the HTTP verb.
        /// </summary>
        public enum HTTP_RequestType
        {
            POST,
            GET,
            PUT,
            DELETE,
            PATCH,
            OPTIONS,
            TRACE
        }

        /// <summary>
        /// GetData dispatches on this value to pick how the request is made.
        /// </summary>
        [Rename("数据更新方法")]
        public dataRequestType m_dataRequestType = dataRequestType.UnityWebRequest;

        [SerializeField, Rename("HTTP请求类型"), Space(10)]
        private HTTP_RequestType m_HTTPRequestType = HTTP_RequestType.POST;
        public HTTP_RequestType HTTPRequestType { get => m_HTTPRequestType; set => m_HTTPRequestType = value; }

        /// <summary>
        /// Base address. For GET the query built by ConfigRequestGET is appended to a copy in
        /// dataLogicStruct, so this field itself is never changed by a request.
        /// </summary>
        [Rename("数据更新地址")]
        public string url = "https://m.np.playstation.com/api/search/v1/universalSearch";

        [Rename("启用调试输出")]
        public bool enableDebug = false;

        /// <summary>
        /// Manual runs only when a request method is called. OnEnable runs one request per
        /// activation. TimeInterval and EndlessLoop start the looping coroutine from OnEnable or
        /// SetDataUpdateInterval.
        /// </summary>
        public enum DataUpdateIntervalType
        {
            [Rename("手动调用")] Manual,
            [Rename("每次激活")] OnEnable,
            [Rename("指定时间间隔")] TimeInterval,
            [Rename("最快循环速度")] EndlessLoop,
        }
        [SerializeField, Rename("数据更新频率")]
        private DataUpdateIntervalType m_dataUpdateType = DataUpdateIntervalType.Manual;
        public DataUpdateIntervalType DataUpdateType { get => m_dataUpdateType; }

        /// <summary>
        /// Waited with WaitForSecondsRealtime, so it counts unscaled real time. The wait starts
        /// after each response finishes, not between request starts.
        /// </summary>
        [SerializeField, Rename("指定时间间隔（秒）")]
        private float dataUpdateInterval = 5;
        public float DataUpdateInterval { get => dataUpdateInterval; }

        [Rename("返回数据为图片"), Tooltip("启用后，返回数据将被解析为图片（Texture2D）")]
        public bool isImageResponse = false;

        /// <summary>
        /// Stops any running request before switching modes, then restarts looping only for the two
        /// loop modes. newInterval is stored only for TimeInterval, so switching to EndlessLoop
        /// keeps the old interval. Manual or OnEnable leaves nothing running.
        /// </summary>
        public virtual void SetDataUpdateInterval(DataUpdateIntervalType newUpdateType, int newInterval = 5)
        {
            StopDataLogic();
            m_dataUpdateType = newUpdateType;
            if (newUpdateType == DataUpdateIntervalType.TimeInterval)
            {
                dataUpdateInterval = newInterval;
            }
            if (newUpdateType == DataUpdateIntervalType.TimeInterval || newUpdateType == DataUpdateIntervalType.EndlessLoop)
            {
                LoopGetDataLogic();
            }
        }

        public enum HTTP_UploadDataType
        {
            [Rename("不上传")]
            None,
            [Rename("自定义字符串")]
            String,
            [Rename("Byte数组")]
            Bytes,
            [Rename("本地文件")]
            LocalFile,
        }
        /// <summary>
        /// Decides which payload GetDataByHttp reads from uploadParamater and how it casts it:
        /// string for String and LocalFile, byte[] for Bytes. The setters below set both together
        /// so the cast matches.
        /// </summary>
        [Rename("上传内容")]
        public HTTP_UploadDataType httpUploadDataType = HTTP_UploadDataType.None;

        [Rename("自定义 请求头 Headers 参数"), Space(5)]
        public bool enableHeaderParameter = false;

        #region 请求头 Headers
        [System.Serializable]
        public class HeaderParameter
        {
            public string key;
            public string value;
        }

        [Rename("请求头 Headers")]
        public List<HeaderParameter> headerParameters = new List<HeaderParameter>();

        #endregion

        [Rename("上传 表单 Form 参数"), Space(5)]
        public bool enableFormParameter = false;

        #region 上传表单

        [System.Serializable]
        public class FormParameter
        {
            public string key;
            public string value;
        }

        [Rename("表单参数 Form")]
        public List<FormParameter> formParameters = new List<FormParameter>();

        #endregion

        [Rename("上传内容格式（默认为JSON）")]
        public bool enableCustomContentType = false;

        /// <summary>
        /// Sent as Content-Type only when a raw String, Bytes or LocalFile body is attached to a
        /// non-GET request.
        /// </summary>
        [Rename("上传内容类型（默认为JSON）"), Space(10)]
        public string customContentType = "application/json";

        /// <summary>
        /// 上传的参数（在使用之前请先设置 httpUploadDataType）
        /// </summary>
        [Rename("Bytes 参数"), Tooltip("建议在发送前使用 SetParamater_Bytes 函数自定义")]
        public object uploadParamater;

        /// <summary>
        /// 得到表单上传数据
        /// </summary>
        public virtual void SetParamater_Form(List<FormParameter> customFom)
        {
            // Stores the caller's list reference itself, so later edits to that list show up in
            // the next request.
            enableFormParameter = true;
            formParameters = customFom;
        }

        public virtual void SetParamater_Header(List<HeaderParameter> customFom)
        {
            enableHeaderParameter = true;
            headerParameters = customFom;
        }

        /// <summary>
        /// 得到字符串上传数据
        /// </summary>
        public virtual void SetParamater_String(string customString, string contentType = "application/json")
        {
            // For GET this same string is not sent as a body; ConfigRequestGET escapes it into a
            // json query parameter.
            httpUploadDataType = HTTP_UploadDataType.String;
            uploadParamater = customString;
            enableCustomContentType = true;
            customContentType = contentType;
        }

        public virtual void SetParamater_FilePath(string customFilePath, string contentType = "application/octet-stream")
        {
            // An empty path returns without touching any field, so the previous upload settings
            // stay in force.
            if (string.IsNullOrEmpty(customFilePath)) return;
            httpUploadDataType = HTTP_UploadDataType.LocalFile;
            uploadParamater = customFilePath;
            enableCustomContentType = true;
            customContentType = contentType;

        }

        /// <summary>
        /// 得到Byte数组上传数据
        /// </summary>
        public virtual void SetParamater_Bytes(byte[] customBytes, string contentType)
        {
            // Null or empty input is only logged; the earlier upload type, payload and content
            // type remain.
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
        #endregion
        #region 数据监听
        [System.Serializable]
        public class BaseEvent : UnityEvent { }

        [System.Serializable]
        public class FloatBaseEvent : UnityEvent<float> { }

        [System.Serializable]
        public class BoolEvent : UnityEvent<bool> { }
        [System.Serializable]
        public class StringEvent : UnityEvent<string> { }

        [System.Serializable]
        public class StringBoolEvent : UnityEvent<string, bool> { }

        public delegate void IntDelegate(int value);

        public delegate void StringDelegate(string value);

        // 发送图片
        [System.Serializable]
        public class Texture2DEvent : UnityEvent<Texture2D> { }
        public delegate void Texture2DDelegate(UnityEngine.Texture2D value);

        public delegate void boolDelegate(bool value);

        /// <summary>
        /// Receives the response body text on success when isImageResponse is off.
        /// </summary>
        [SerializeField, Rename("当获取到数据时执行的事件")]
        private StringEvent onGetDataEvent;
        public StringDelegate onGetDataDelegate;

        /// <summary>
        /// Receives request.error, the local file read error, or a fixed message when the image
        /// cannot be decoded.
        /// </summary>
        [SerializeField, Rename("当请求数据出错时执行的事件")]
        private StringEvent onGetErrorDataEvent;
        /// <summary>
        /// 当请求数据出错时执行的事件，传入的参数就是收到信息的具体错误数据
        /// </summary>
        public StringDelegate onGetErrorDataDelegate;

        [SerializeField, Rename("当获取到图片时执行的事件")]
        private Texture2DEvent onGetImageEvent;
        public Texture2DDelegate onGetImageDelegate;
        #endregion
        #region 功能
        /// <summary>
        /// Carries the per-request URL and form so ConfigRequestGET and ConfigRequestPOST can fill
        /// them by ref without altering url.
        /// </summary>
        private struct dataLogicStruct
        {
            public DataSourceBase source;
            public string GetUrl;
            public WWWForm form;
        }

        /// <summary>
        /// Handle to the single-request coroutine. The loop coroutine reassigns it every cycle, and
        /// StopDataLogic clears both handles.
        /// </summary>
        public Coroutine dataLogicCoroutine;

        public Coroutine dataLogicLoopCoroutine;
        /// <summary>
        ///  开启协程更新数据
        /// </summary>
        public void GetDataLogic()
        {
            // Stopping first keeps one request at a time. This also ends a running loop, so
            // calling it in a loop mode leaves just this one request.
            StopDataLogic();
            dataLogicCoroutine = StartCoroutine(GetData());
        }

        /// <summary>
        /// 开启循环请求数据
        /// </summary>
        public void LoopGetDataLogic()
        {
            if (m_dataUpdateType == DataUpdateIntervalType.TimeInterval || m_dataUpdateType == DataUpdateIntervalType.EndlessLoop)
            {
                StopDataLogic();
                dataLogicLoopCoroutine = StartCoroutine(_loopGetDataLogic());
            }
            else Debug.LogError("当前更新逻辑并非循环模式");
        }

        public void StopDataLogic()
        {
            // The null checks let this run when nothing is active, and clearing the handles marks
            // that nothing is running.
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
        private System.Collections.IEnumerator _loopGetDataLogic()
        {
            while (true)
            {
                // Each cycle starts a fresh request coroutine and yields on it, so the loop waits
                // for the whole request. EndlessLoop then starts the next request at once, and
                // TimeInterval waits first.
                if (dataLogicCoroutine != null)
                {
                    StopCoroutine(dataLogicCoroutine);
                    dataLogicCoroutine = null;
                }
                dataLogicCoroutine = StartCoroutine(GetData());
                yield return dataLogicCoroutine;
                if (m_dataUpdateType == DataUpdateIntervalType.TimeInterval)
                {
                    yield return new WaitForSecondsRealtime(dataUpdateInterval);
                }
            }
        }

        public enum dataRequestType
        {
            UnityWebRequest,
        }
        System.Collections.IEnumerator GetData()
        {
            switch (m_dataRequestType)
            {
                case dataRequestType.UnityWebRequest:
                    // The request is stepped inside this coroutine, so yielding on
                    // dataLogicCoroutine waits for the response and stopping it stops the request.
                    var http = GetDataByHttp();
                    while (http.MoveNext()) yield return http.Current;
                    yield break;
            }
            // Reached only when m_dataRequestType matches no case above.
            Debug.LogError("暂不支持其他格式请求");
            yield return null;
        }

        protected virtual System.Collections.IEnumerator GetDataByHttp()
        {
            dataLogicStruct state = new();
            // The request is built from the method chosen when the coroutine starts, so changing
            // HTTPRequestType mid-request only affects the next cycle. GET builds the query; every
            // other verb fills the form as POST does.
            state.source = this;
            state.GetUrl = url;
            state.form = new WWWForm();
            switch (m_HTTPRequestType)
            {
                // The order of the labels does not matter; GET still selects its own case.
                default: ConfigRequestPOST(ref state); break;
                case HTTP_RequestType.GET: ConfigRequestGET(ref state); break;
            }

            using UnityWebRequest request =
                m_HTTPRequestType != HTTP_RequestType.GET ?
                UnityWebRequest.Post(url, state.form) :
                UnityWebRequest.Get(state.GetUrl);
            // Post builds the form body, then the verb is replaced with the enum name. PUT, DELETE
            // and the others therefore keep that form body unless a raw body replaces it below.
            request.method = m_HTTPRequestType.ToString();

            if (enableHeaderParameter)
            {
                foreach (var item in headerParameters)
                {
                    // Header entries with an empty key or value are skipped without a log message,
                    // while form entries are logged.
                    if (!string.IsNullOrEmpty(item.key) && !string.IsNullOrEmpty(item.value))
                    {
                        request.SetRequestHeader(item.key, item.value);
                    }
                }
            }

            // A raw body is attached for every verb but GET. Each branch replaces the form upload
            // handler and sets Content-Type from customContentType, so the string, byte and file
            // setters must have set it first.
            if (m_HTTPRequestType != HTTP_RequestType.GET)
            {
                if (httpUploadDataType == HTTP_UploadDataType.String)
                {
                    // The cast expects the string stored by SetParamater_String. An empty string
                    // leaves the form body in place.
                    string postData = (string)uploadParamater;
                    if (!string.IsNullOrEmpty(postData))
                    {
                        request.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(postData));
                        request.SetRequestHeader("Content-Type", customContentType);
                    }
                }
                else if (httpUploadDataType == HTTP_UploadDataType.Bytes)
                {
                    // A null or empty array likewise leaves the form upload handler untouched.
                    byte[] contentBytes = (byte[])uploadParamater;
                    if (contentBytes != null && contentBytes.Length > 0)
                    {
                        request.uploadHandler = new UploadHandlerRaw(contentBytes);
                        request.SetRequestHeader("Content-Type", customContentType);
                    }
                }
                else if (httpUploadDataType == HTTP_UploadDataType.LocalFile)
                {
                    string filePath = (string)uploadParamater;
                    if (string.IsNullOrEmpty(filePath)) { }
                    else
                    {
                        // The local file is read through a second UnityWebRequest, so filePath
                        // must be a form that UnityWebRequest.Get accepts. A failed read is
                        // reported as an error and the main request is not sent.
                        using var localRequest = UnityWebRequest.Get(filePath);
                        yield return localRequest.SendWebRequest(); // 等待本地请求完成
                        if (localRequest.result != UnityWebRequest.Result.Success)
                        {
                            // The message overload passes the read error text itself to the error
                            // listeners.
                            EventLogic(null, localRequest.error, true);
                            yield break;
                        }
                        // The whole file is held in memory and sent as the body.
                        request.uploadHandler = new UploadHandlerRaw(localRequest.downloadHandler.data);
                        request.SetRequestHeader("Content-Type", customContentType);
                    }
                }
            }

            yield return request.SendWebRequest();
            switch (request.result)
            {
                case UnityWebRequest.Result.ConnectionError:
                case UnityWebRequest.Result.DataProcessingError:
                case UnityWebRequest.Result.ProtocolError:
                    {
                        // The response text is logged only in debug mode; listeners receive
                        // request.error, not the body.
                        if (enableDebug) Debug.LogError(request.downloadHandler.text);
                        EventLogic(null, request.error, true);
                        break;
                    }
                case UnityWebRequest.Result.Success:
                    {
                        if (isImageResponse)
                        {
                            // 尝试解析图片
                            Texture2D texture = new (2, 2);
                            bool isImageValid = texture.LoadImage(request.downloadHandler.data);
                            if (isImageValid)
                            {
                                if (enableDebug) Debug.Log("成功解析图片数据");
                                EventLogic(texture);
                            }
                            else
                            {
                                if (enableDebug) Debug.LogError("无法解析为图片数据");
                                // Uses the overload that takes a message, so listeners see this
                                // text and not the generic text of EventLogic(Texture2D, bool).
                                EventLogic(null, "无法解析为图片数据", true);
                            }
                        }
                        else
                        {
                            if (enableDebug) Debug.Log(name + ":" + request.downloadHandler.text);
                            // The string overload sends the text to onGetDataEvent and then
                            // onGetDataDelegate.
                            EventLogic(request.downloadHandler.text);
                        }
                        break;
                    }
            }

        }

        void ConfigRequestGET(ref dataLogicStruct state)
        {
            if (enableFormParameter)
            {
                if (formParameters.Count > 0)
                {
                    // Parameters are URL-escaped and joined as key=value. For example, key
                    // a=1 and b=2 give "?a=1&b=2". Entries with an empty key or value are skipped.
                    state.GetUrl += state.GetUrl.Contains("?") ? "&" : "?";
                    for (int i = 0; i < formParameters.Count; i++)
                    {
                        if (string.IsNullOrEmpty(formParameters[i].key) || string.IsNullOrEmpty(formParameters[i].value))
                        {
                            Debug.Log($"有表单参数为空，已跳过，请检查 序号={i}");
                            continue;
                        }
                        state.GetUrl += UnityWebRequest.EscapeURL(formParameters[i].key) + "=" + UnityWebRequest.EscapeURL(formParameters[i].value);
                        if (i < formParameters.Count - 1)
                        {
                            state.GetUrl += "&";
                        }
                    }
                }
            }
            // The string payload is added as json=<escaped text>, joined with '?' or '&' depending
            // on whether the URL already has a query.
            if (httpUploadDataType == HTTP_UploadDataType.String)
            {
                string postData = (string)uploadParamater;
                string escapedData = UnityWebRequest.EscapeURL(postData);
                state.GetUrl += (state.GetUrl.Contains("?") ? "&" : "?") + "json=" + escapedData;
            }
            else if (httpUploadDataType != HTTP_UploadDataType.None)
            {
                // Byte and file payloads are not put into a GET URL; they are only logged, and the
                // request goes out without them.
                Debug.Log($"暂不支持{httpUploadDataType}内容请求格式");
            }

        }

        /// <summary>
        /// Fills the WWWForm that is later passed to UnityWebRequest.Post. With parameters disabled
        /// or no valid entry, the form stays empty.
        /// </summary>
        void ConfigRequestPOST(ref dataLogicStruct state)
        {
            if (!enableFormParameter) return;

            if (formParameters.Count > 0)
            {
                for (int i = 0; i < formParameters.Count; i++)
                {
                    if (string.IsNullOrEmpty(formParameters[i].key) || string.IsNullOrEmpty(formParameters[i].value))
                    {
                        Debug.Log($"表单{i}项为空，将不会填入表单。");
                        continue;
                    }
                    else state.form.AddField(formParameters[i].key, formParameters[i].value);
                }
            }

        }

        public virtual void OnEnable()
        {
            // OnEnable mode fires one request per activation. The LoopGetDataLogic call that
            // follows starts the loop only in TimeInterval and EndlessLoop modes.
            if (m_dataUpdateType == DataUpdateIntervalType.OnEnable)
            {
                GetDataLogic();
            }
            LoopGetDataLogic();
        }

        /// <summary>
        /// The serialized UnityEvent fires before the code-assigned delegate, and the
        /// null-conditional calls let either one be unset.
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

        public virtual void EventLogic(Texture2D texture, bool isError = false)
        {
            if (isError)
            {
                // On error this overload always reports a fixed text, so the cause is not passed
                // on.
                onGetErrorDataEvent?.Invoke("图片解析失败");
                onGetErrorDataDelegate?.Invoke("图片解析失败");
            }
            else
            {
                onGetImageEvent?.Invoke(texture);
                onGetImageDelegate?.Invoke(texture);
            }
        }

        public virtual void EventLogic(Texture2D texture, string errorMessage, bool isError = false)
        {
            // Unlike the overload above, the caller's own errorMessage reaches the error
            // listeners.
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

        #endregion
    }

    /// <summary>
    /// 数据请求假对象
    /// </summary>
    public abstract class DataSourceApi
    {
        /// <summary>
        /// 得到标记有重命名的字段
        /// </summary>
        public IEnumerable<(object value, RenameAttribute rename, string fieldName)> GetTargetRenameFlagFields()
        {
            // Pairs each field marked with RenameAttribute with its current value on this
            // instance, keeping only those whose attribute name is non-empty.
            return DranoBex.Runtime.MacroLibrary.MacroReflection.
                GetTargetRuntimeFieldsAttribute<RenameAttribute>(this).Select(a => 
                (a.field.GetValue(this), a.attribute, a.field.Name)). Where(a => !string.IsNullOrEmpty(a.attribute.name));
        }

        public static implicit operator List<KeyValuePair<string, object>>(DataSourceApi t)
        {
            // Each conversion takes a new field snapshot through MacroReflection, so it uses the
            // values present at the moment of conversion.
            return DranoBex.Runtime.MacroLibrary.MacroReflection.GetFieldsAnonymousSnapshoot(t).ToList();
        }

        public static implicit operator bool(DataSourceApi t)
        {
            // True when the snapshot yields at least one entry.
            return DranoBex.Runtime.MacroLibrary.MacroReflection.GetFieldsAnonymousSnapshoot(t).Any();
        }

        public static implicit operator List<DataSourceBase.FormParameter>(DataSourceApi t)
        {
            // Null field values become null strings, and ConfigRequestGET and ConfigRequestPOST
            // skip such entries.
            return DranoBex.Runtime.MacroLibrary.MacroReflection.GetFieldsAnonymousSnapshoot(t).
                Select(a => new DataSourceBase.FormParameter() { key = a.Key, value = a.Value?.ToString() }).ToList();
        }

        public static implicit operator List<DataSourceBase.HeaderParameter>(DataSourceApi t)
        {
            // HeaderParameter entries with null values are likewise skipped when GetDataByHttp
            // applies headers.
            return DranoBex.Runtime.MacroLibrary.MacroReflection.GetFieldsAnonymousSnapshoot(t).
                Select(a => new DataSourceBase.HeaderParameter() { key = a.Key, value = a.Value?.ToString() }).ToList();
        }
    }

}
