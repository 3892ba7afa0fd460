/*
 * Declares the option types for the HTTP data driver: enums for the request method, upload body
 * kind, refresh mode and request backend; serializable key/value pairs for form fields and
 * headers; and single-argument callback delegates.
 */
using DranoBex.Runtime.CustomEditor;
using System;
using UnityEngine;

namespace DranoBex.Runtime.Type.Base
{
    // 定义 POST 或 GET 请求类型
    public enum HTTP_RequestType
    {
        POST, GET
    }

    // 定义上传数据类型
    public enum HTTP_UploadDataType
    {
        [Rename("不上传")] None,
        [Rename("自定义字符串")] String,
        [Rename("Byte数组")] Bytes,
        [Rename("本地文件")] LocalFile
    }

    /// <summary>
    /// WWWDataDriver skips a pair whose key or value is null or empty, so a half-filled entry is
    /// left out of the request.
    /// </summary>
    [Serializable]
    public class FormParameter
    {
        public string key;
        public string value;
    }

    [Serializable]
    public class HeaderParameter
    {
        public string key;
        public string value;
    }

    public delegate void IntDelegate(int value);
    public delegate void StringDelegate(string value);
    public delegate void Texture2DDelegate(Texture2D value);
    public delegate void boolDelegate(bool value);

    public enum dataRequestType
    {
        /// <summary>
        /// The only backend; GetData sends nothing for any other value.
        /// </summary>
        UnityWebRequest
    }
    public enum dataUpdateIntervalType
    {
        [Rename("手动调用")]
        Manual,
        [Rename("每次激活")]
        OnEnable,
        [Rename("指定时间间隔")]
        TimeInterval,
        [Rename("最快循环速度")]
        endlessLoop
    }
}
