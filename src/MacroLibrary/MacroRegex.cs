/*
 * Pulls typed values out of loose text with regular expressions: date-time digit runs, vectors of
 * two to four numbers, single numbers, Unity rich-text tags and Wavefront OBJ mesh lines, plus a
 * SQL identifier check and group-based template substitution. Each Try method runs one shared
 * static Regex through TryMatch, which searches anywhere in the input and keeps only the first
 * match. Capture groups are then turned into values by MatchInt32 or MatchNumber. The OBJ helpers
 * chain lazily: TryParseObjEachItemContext splits lines into per-object groups, and
 * ParseMeshPoints turns each group's vertex lines into Unity-space points.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace DranoBex.Runtime.MacroLibrary
{
    public static class MacroRegex
    {
        /// <summary>
        /// Six digit runs separated by runs of non-digits, read as year, month, day, hour, minute,
        /// second; the last three capture groups are optional, and text after the match is ignored
        /// because the pattern is not anchored.
        /// </summary>
        public static Regex Datetime_yyyyMMddhhmmss = new Regex(@"(\d+)[^0-9]+(\d+)[^0-9]+(\d+)[^0-9]+(\d+)?[^0-9]+(\d+)?[^0-9]+(\d+)?");

        public static bool TryParseDatatime(this string data, out DateTime time)  
        {
            if (TryMatch(Datetime_yyyyMMddhhmmss, data, out var match)) 
            { 
                // Groups map in order to year, month, day, hour, minute, second. A matched value
                // outside the DateTime range, such as month 13, makes the constructor throw
                // instead of returning false, and a digit run too long for an int makes int.Parse
                // throw.
                time = new DateTime(MatchInt32(match, 0), MatchInt32(match, 1), MatchInt32(match, 2), MatchInt32(match, 3), MatchInt32(match, 4), MatchInt32(match, 5));
                return true;
            }
            time = default;
            return false;
        }

        /// <summary>
        /// Takes a zero-based field index and reads Groups[group + 1], because group 0 of a Match
        /// is the whole matched text; a group that did not take part yields 0.
        /// </summary>
        private static int MatchInt32(Match match, int group)
        {
            var g = match.Groups[group + 1];
            if (g.Success)
                return int.Parse(g.Value);
            else return 0;
        }

        /// <summary>
        /// 正则构建四维方向向量
        /// <code>
        /// (x,y,z,w brifly) 不做约束
        /// 300.00,530,10,120
        /// 300,530,10,120
        /// 300 530 10 120
        /// "300"," 530" "10 "," 120 "
        /// 300.00e2 530.00e2 10.00e2 120.00e2
        /// -300.00e-2 -530.00e-2 -10.00e-2 -120.00e-2
        /// </code>
        /// </summary>
        public static Regex GeneralVector4 = new Regex(@"([+-]?\d+\.?\d*|[+-]?\.\d+)([eE][+-]?\d+)?[,\s""]+([+-]?\d+\.?\d*|[+-]?\.\d+)([eE][+-]?\d+)?[,\s""]+([+-]?\d+\.?\d*|[+-]?\.\d+)([eE][+-]?\d+)?[,\s""]+([+-]?\d+\.?\d*|[+-]?\.\d+)([eE][+-]?\d+)?");

        /// <summary>
        /// Parses as doubles first and narrows each component to float; on failure the out value is
        /// the zero vector, because the double tuple comes back as default.
        /// </summary>
        public static bool TryParseVector(this string data, out Vector4 value)
        {
            bool result = TryParseVector(data, out (double, double, double, double) v);
            value = new Vector4((float)v.Item1, (float)v.Item2, (float)v.Item3, (float)v.Item4);
            return result;
        }
        public static bool TryParseVector(this string data, out (double,double,double,double) value)
        {
            // Only the first four numbers found are read, so in "a 1,2,3,4,5" the result is (1, 2,
            // 3, 4) and the trailing 5 is ignored.
            if (TryMatch(GeneralVector4, data, out var match))
            {
                // Each number spans two groups, mantissa then optional exponent, so the four
                // components start at field indexes 0, 2, 4 and 6; MatchNumber adds one more to
                // skip group 0.
                value = (MatchNumber(match, 0), MatchNumber(match, 2), MatchNumber(match, 4), MatchNumber(match, 6));
                return true;
            }
            value = default;
            return false;
        }

        /// <summary>
        /// 正则构建三维方向向量
        /// <code>
        /// (x,y,z,w brifly) 不做约束
        /// 300.00,530,10
        /// 300,530,10
        /// 300 530 10
        /// "300"," 530" "10 "
        /// 300.00e2 530.00e2 10.00e2
        /// -300.00e-2 -530.00e-2 -10.00e-2
        /// </code>
        /// </summary>
        public static Regex GeneralVector3 = new Regex(@"([+-]?\d+\.?\d*|[+-]?\.\d+)([eE][+-]?\d+)?[,\s""]+([+-]?\d+\.?\d*|[+-]?\.\d+)([eE][+-]?\d+)?[,\s""]+([+-]?\d+\.?\d*|[+-]?\.\d+)([eE][+-]?\d+)?");
        /// <summary>
        /// Same narrowing as the Vector4 overload, with the zero vector on failure.
        /// </summary>
        public static bool TryParseVector(this string data, out Vector3 value)
        {
            bool result = TryParseVector(data, out (double, double, double) v);
            value = new Vector3((float)v.Item1, (float)v.Item2, (float)v.Item3);
            return result;
        }
        public static bool TryParseVector(this string data, out (double, double, double) value)
        {
            // With input "1,2,3,4" the three-number pattern stops after 3, so the fourth value is
            // dropped without failing.
            if (TryMatch(GeneralVector3, data, out var match))
            {
                // Field indexes step by two for the same mantissa-and-exponent pairing as in the
                // four-component parser.
                value = (MatchNumber(match, 0), MatchNumber(match, 2), MatchNumber(match, 4));
                return true;
            }
            value = default;
            return false;
        }

        /// <summary>
        /// 正则构建二维方向向量
        /// <code>
        /// (x,y,z,w brifly) 不做约束
        /// 300.00,530
        /// 300,530
        /// 300 530
        /// "300"," 530"
        /// 300.00e-2 530.00e-2
        /// -300.00e2 -530.00e2
        /// </code>
        /// </summary>
        public static Regex GeneralVector2 = new Regex(@"([+-]?\d+\.?\d*|[+-]?\.\d+)([eE][+-]?\d+)?[,\s""]+([+-]?\d+\.?\d*|[+-]?\.\d+)([eE][+-]?\d+)?");
        /// <summary>
        /// Narrows the double pair to float; on failure both components are 0.
        /// </summary>
        public static bool TryParseVector(this string data,  out Vector2 value)
        {
            bool result = TryParseVector(data, out (double, double) v);
            value = new Vector2((float)v.Item1, (float)v.Item2);
            return result;
        }

        public static bool TryParseVector(this string data, out (double, double) value)
        {
            if (TryMatch(GeneralVector2, data, out var match))
            {
                // The two numbers start at field indexes 0 and 2, each followed by its optional
                // exponent group.
                value = (MatchNumber(match, 0), MatchNumber(match, 2));
                return true;
            }
            value = default;
            return false;
        }

        /// <summary>
        /// 匹配一个浮点数，数字可以带e，如130.00 130e-2
        /// </summary>
        public static Regex GeneralNumber = new Regex(@"([+-]?\d+\.?\d*|[+-]?\.\d+)([eE][+-]?\d+)?");
        /// <summary>
        /// Narrows the double result; a value beyond float range becomes infinity under the cast.
        /// </summary>
        public static bool TryParseNumber(this string data, out float value) 
        {
            bool result = TryParseNumber(data, out double d);
            value = (float)d;
            return result;
        }
        public static bool TryParseNumber(this string data, out double value)
        {
            // The first number anywhere in the text is taken, so "w=12.5e1px" gives 125, and text
            // with no digits returns false with value 0.
            if (TryMatch(GeneralNumber, data, out var match))
            {
                value = MatchNumber(match, 0);
                return true;
            }
            value = 0;
            return false;
        }

        /// <summary>
        /// Group group + 1 is the mantissa, parsed with the invariant culture so a dot is always
        /// the decimal separator; group group + 2 is the optional exponent, with its leading e or E
        /// removed by Substring(1). Example: "-300.00e-2" gives mantissa -300 and exponent -2, so
        /// -300 * 10^-2 = -3. The power comes from Mathf.Pow, which computes in float.
        /// </summary>
        private static double MatchNumber(Match match, int group)
        {
            double temp = double.Parse(match.Groups[group + 1].Value, CultureInfo.InvariantCulture);
            if (match.Groups[group + 2].Success)
            {
                int expX = int.Parse(match.Groups[group + 2].Value.Substring(1), CultureInfo.InvariantCulture);
                return temp * Mathf.Pow(10, expX);
            }
            return temp;
        }

        /// <summary>
        /// 依照RGBA打表构建正则
        /// <code> 处理浮点数形式的RGBA表示，形如RGBA(255.012,3.0120,103.140,103,110.0)</code>
        /// </summary>
        public static Regex RGBAColor = new Regex(@"RGBA\((\d+\.*\d*),\s*(\d+\.*\d*),\s*(\d+\.*\d*),\s*(\d+\.*\d*)\)");

        /// <summary>
        /// 依照Argb打表构建正则
        /// <code> 处理System.Color的tostring形式的表达构建的正则，形如Color [A=255, R=30, G=230, B=123]</code>
        /// </summary>
        public static Regex SystemARGBColor = new Regex(@"Color\s?\[A=(\d+), R=(\d+), G=(\d+), B=(\d+)\]");

        /// <summary>
        /// 依照Argb打表构建正则
        /// <code> 处理System.Color的tostring形式的表达构建的正则，形如Color [Empty]</code>
        /// </summary>
        public static Regex SystemColorEmpty = new Regex(@"Color\s?\[Empty\]");

        /// <summary>
        /// 依照System.Color.HTMLString处理带形的正则解析
        /// <code> 处理System.Color的HTMLString形式的表达构建的正则，形如#fd5 #f443dd #ff0011</code>
        /// </summary>
        public static Regex SystemColorCommand = new Regex(@"#([0-9a-fA-F].)([0-9a-fA-F].)([0-9a-fA-F].)");

        /// <summary>
        /// Static field initializers run in declaration order, so these four strings must stay
        /// above fullRichTextColorCommandRegex, which is built from pattern. Names from
        /// MacroColor.CommonColorMap are joined as regex alternatives exactly as stored and are
        /// tried before the hex form.
        /// </summary>
        private static string colorNamesPattern = string.Join("|", MacroColor.CommonColorMap.Keys);
        /// <summary>
        /// A # followed by three hex digits, then an optional three and an optional two more.
        /// </summary>
        private static string hexColorPattern = "#[0-9a-fA-F]{3}(?:[0-9a-fA-F]{3})?(?:[0-9a-fA-F]{2})?";
        private static string colorPattern = $"(?:{colorNamesPattern}|{hexColorPattern})";
        /// <summary>
        /// (?i) makes the tag and color names case-insensitive. Group 1 is the color and group 2 is
        /// the text up to &lt;/color&gt;, or, under the Multiline option used below, up to the end
        /// of the line.
        /// </summary>
        private static string pattern = $@"(?i)<color=({colorPattern})>(.*?)(?:</color>|$)";
        /// <summary>
        /// 最全的颜色正则表达式，能匹配正则中所有Unity可以匹配的颜色格式，且进一步匹配了字符串完整性。
        /// 如果挑剔时间复杂度，那么可以使用此正则表达式
        /// </summary>
        [Obsolete("此颜色正则处理比较复杂，仅用于观赏，而不建议使用")]
        public static Regex fullRichTextColorCommandRegex = new Regex(pattern, RegexOptions.Multiline);

        /// <summary>
        /// 使用富文本颜色正则解析颜色
        /// </summary>
        [Obsolete("建议使用MacroColor.TryParseColor处理颜色，使用正则库方式处理可能会带来更高的性能损耗")]
        public static bool TryParseColor(string data, out Color color)
        {
            // Only group 1, the color text, is handed to MacroColor.TryParseColor; any failure,
            // including no tag at all, leaves color white.
            if (TryMatch(fullRichTextColorCommandRegex, data, out var match) && MacroColor.TryParseColor(match.Groups[1].Value, out Color parsed))
            {
                color = parsed;
                return true;
            }
            color = Color.white;
            return false;
        }

        #region 3DMesh
        /// <summary>
        /// 注释的正则表达式，Attribution现在并不好，但不应当妨碍正则跳过zhushi
        /// </summary>
        public static Regex ObjMeshAnnotation = new Regex(@"#\s+(.*)");

        /// <summary>
        /// The OBJ patterns are anchored with ^ and $ and built without Multiline, so each expects
        /// a single line passed alone.
        /// </summary>
        public static Regex ObjMeshName = new Regex(@"^[oO]\s+(.*)$");
        /// <summary>
        /// Accepts plain decimals with an optional leading minus; exponent forms such as 1e-3 do
        /// not match.
        /// </summary>
        public static Regex ObjMeshVector3 = new Regex(@"^[vV]\s+(-?\d+\.*\d*)\s+(-?\d+\.*\d*)\s+(-?\d+\.*\d*)$");
        /// <summary>
        /// Two 1-based vertex indices after l; any other count of indices fails.
        /// </summary>
        public static Regex ObjMeshLine = new Regex(@"^[lL]\s+(\d+)\s+(\d+)$");
        public static Regex ObjMeshFaceNormal = new Regex(@"^[vV][nN]\s+(-?\d+\.*\d*)\s+(-?\d+\.*\d*)\s+(-?\d+\.*\d*)$");
        static Regex ObjMeshSmoothingGroup = new Regex(@"^[sS]\s+(\d)$");
        /// <summary>
        /// Accepts only the vertex//normal corner form, such as "f 1//4 2//5 3//6"; a line
        /// containing 1/2/3 or a bare 1 fails as a whole.
        /// </summary>
        static Regex ObjMeshFacePointGroup = new Regex(@"^[fF]\s+((?:\d+//\d+\s*)+)$");
        /// <summary>
        /// Matches each corner separately; groups 2 and 3 may be empty, which
        /// TryParseObjFacePointGroup turns into -1.
        /// </summary>
        static Regex ObjMeshFacePoint = new Regex(@"(\d+)/(\d*)/(\d*)");

        /// <summary>
        /// Applied after the y/z swap in the point and normal parsers. Swap and rotation together
        /// map OBJ (x, y, z) to (-x, y, z) up to float rounding: (1, 2, 3) becomes (1, 3, 2) and
        /// then (-1, 2, 3).
        /// </summary>
        static readonly Quaternion objGetConvertRotate = Quaternion.Euler(-90, 180, 0);

        /// <summary>
        /// 解析Obj中的物体名称行
        /// </summary>
        public static bool TryParseObjItemName(this string lineData, out string value)
        {
            // Group 1 is everything after the o and its spaces, so "o Cube.001" gives "Cube.001",
            // and a line of only o and spaces gives an empty name.
            if (TryMatch(ObjMeshName, lineData, out var match))
            {
                value = match.Groups[1].Value;
                return true;
            }
            value = string.Empty;
            return false;
        }

        /// <summary>
        /// 解析Obj中的顶点行，并转换到Unity坐标系
        /// </summary>
        public static bool TryParseObjMeshPoint(this string lineData, out Vector3 value)
        {
            if (TryMatch(ObjMeshVector3, lineData, out var match))
            {
                // Components are read in x, z, y order, swapping OBJ's y and z before the
                // rotation.
                value = new Vector3(float.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture), float.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture));
                value = objGetConvertRotate * value;
                return true;
            }
            value = default;
            return false;
        }

        /// <summary>
        /// 解析Obj中的法线行，并转换到Unity坐标系
        /// </summary>
        public static bool TryParseObjFaceNormal(this string lineData, out Vector3 value)
        {
            if (TryMatch(ObjMeshFaceNormal, lineData, out var match))
            {
                // Same swap and rotation as for vertices, so normals fit the converted geometry.
                value = new Vector3(float.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture), float.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture));
                value = objGetConvertRotate * value;
                return true;
            }
            value = default;
            return false;
        }

        /// <summary>
        /// 解析Obj中的面行，缺失的索引以-1表示
        /// </summary>
        public static bool TryParseObjFacePointGroup(this string lineData, out IEnumerable<(int, int, int)> value)
        {
            List<(int, int, int)> list = new List<(int, int, int)>();
            // The whole line is first checked against the face pattern, then the corners are read
            // with a separate Matches call over the same line.
            if (TryMatch(ObjMeshFacePointGroup, lineData, out var match))
            {
                var matches = ObjMeshFacePoint.Matches(lineData);
                // Indices stay 1-based as written in the line. Example: "f 1//4 2//5 3//6" yields
                // (1, -1, 4), (2, -1, 5), (3, -1, 6). On failure value is null.
                value = MacroMath.SelectConvert<Match>(matches, o => (Match)o)
                    .Where(m => m.Success)
                    .Select(m => (
                        int.Parse(m.Groups[1].Value),
                        m.Groups[2].Length > 0 ? int.Parse(m.Groups[2].Value) : -1,
                        m.Groups[3].Length > 0 ? int.Parse(m.Groups[3].Value) : -1));
                return true;
            }
            value = null;
            return false;
        }

        /// <summary>
        /// 按物体名称将Obj文本行分组
        /// </summary>
        public static IEnumerable<(string, List<string>)> TryParseObjEachItemContext(IEnumerable<string> lineDataes)
        {
            // Lines before the first o line are dropped because tempItemData is still null, and a
            // group is only yielded once the next o line or the end of input closes it. An object
            // with an empty name collects lines but is never yielded. Example: ["v 0 0 0", "o A",
            // "v 1 2 3", "o B"] yields ("A", ["v 1 2 3"]) and then ("B", []).
            string curName = string.Empty;
            List<string> tempItemData = null;
            foreach (var lineData in lineDataes)
            {
                if (TryParseObjItemName(lineData, out var name))
                {
                    if (!string.IsNullOrEmpty(curName) && tempItemData != null)
                        yield return (curName, tempItemData);
                    curName = name;
                    tempItemData = new List<string>();
                }
                else tempItemData?.Add(lineData);
            }
            if (!string.IsNullOrEmpty(curName) && tempItemData != null)
                yield return (curName, tempItemData);
        }

        /// <summary>
        /// 按物体名称返回各物体的顶点集合
        /// </summary>
        public static IEnumerable<(string, IEnumerable<Vector3>)> TryParseObjEachItemMeshPoint(IEnumerable<string> lineDataes)
        {
            // Both stages are lazy, so input lines are read only as the result is enumerated. Each
            // object's points come only from its v lines, because ParseMeshPoints skips every
            // other line.
            foreach (var item in TryParseObjEachItemContext(lineDataes))
            {
                yield return (item.Item1, ParseMeshPoints(item.Item2));
            }
        }
        #endregion
        #region SQL正则

        /// <summary>
        /// 识别SQL表名或者字段名正则，以防注入 
        /// </summary>
        public static Regex SqlLegalName = new Regex(
                @"^(\[([^\]]+)\]|""([^""]+)""|`([^`]+)`|[\p{L}_][\p{L}0-9_]*)$");

        #endregion
        #region 数学与素数正则
        /// <summary>
        /// 素数检测正则
        /// </summary>
        public static Regex PrimeNumber = new Regex(@"^.?$|^(..+?)\1+$");
        #endregion

        #region Unity命名空间正则
        /// <summary>
        /// 如果一个预制体有实例名，则使用此正则进行匹配。
        /// <code> 例如匹配Prefab(Instance)有形如: name(instance) </code>
        /// </summary>
        static Regex InstanceName = new Regex(@"(.*)\s*\([Ii]nstance\)");
       
        #endregion

        #region 富文本打表正则
        // 1. Align 
        // 段落对齐标记（left|right|center|justify）
        public static Regex RichTextAlignRegex = new Regex(@"<align=(.*?)>(.*?)(?:</align>|$)", RegexOptions.Multiline);
        // 2. Color 
        // 颜色标记（HTML 颜色码）
        public static Regex RichTextColorRegex = new Regex(@"<color=(.*?)>(.*?)(?:</color>|$)", RegexOptions.Multiline);
        // 3. Bold 
        // 加粗
        public static Regex RichTextBRegex = new Regex(@"<b(?:=(.*?))?>(.*?)(?:</b>|$)", RegexOptions.Multiline);
        // 4. Indent 
        // 缩进
        public static Regex RichTextIndentRegex = new Regex(@"<indent=(.*?)>(.*?)(?:</indent>|$)", RegexOptions.Multiline);
        // 5. Character Space 
        // 字符间距
        public static Regex RichTextCspaceRegex = new Regex(@"<cspace=(.*?)>(.*?)(?:</cspace>|$)", RegexOptions.Multiline);
        // 6. Font 
        // 字体名称
        public static Regex RichTextFontRegex = new Regex(@"<font=(.*?)>(.*?)(?:</font>|$)", RegexOptions.Multiline);
        // 7. Font Styles 
        // 加粗（<b>）、斜体（<i>）等
        // 8. Line Height 
        // 行高
        public static Regex RichTextLineHeightRegex = new Regex(@"<line-height=(.*?)>(.*?)(?:</line-height>|$)", RegexOptions.Multiline);
        // 9. Line Indent 
        // 行缩进
        public static Regex RichTextLineIndentRegex = new Regex(@"<line-indent=(.*?)>(.*?)(?:</line-indent>|$)", RegexOptions.Multiline);
        // 10. Link 
        // 文本链接
        public static Regex RichTextLinkRegex = new Regex(@"<link=(.*?)>(.*?)(?:</link>|$)", RegexOptions.Multiline);
        // 11. Lowercase 
        // 强制小写
        public static Regex RichTextLowercaseRegex = new Regex(@"<lowercase(?:=(.*?))?>(.*?)(?:</lowercase>|$)", RegexOptions.Multiline);
        // 12. Uppercase 
        // 强制大写
        public static Regex RichTextUppercaseRegex = new Regex(@"<uppercase(?:=(.*?))?>(.*?)(?:</uppercase>|$)", RegexOptions.Multiline);
        // 13. Small Caps 
        // 转为小型大写字母
        public static Regex RichTextSmallcapsRegex = new Regex(@"<smallcaps(?:=(.*?))?>(.*?)(?:</smallcaps>|$)", RegexOptions.Multiline);
        // 14. Margin 
        // 边距
        public static Regex RichTextMarginRegex = new Regex(@"<margin=(.*?)>(.*?)(?:</margin>|$)", RegexOptions.Multiline);
        // 15. Mark 
        // 文本高亮
        public static Regex RichTextMarkRegex = new Regex(@"<mark=(.*?)>(.*?)(?:</mark>|$)", RegexOptions.Multiline);
        // 16. Monospacing 
        // 等宽字体间距
        public static Regex RichTextMspaceRegex = new Regex(@"<mspace=(.*?)>(.*?)(?:</mspace>|$)", RegexOptions.Multiline);
        // 17. No Parse 
        // 不解析其中的富文本标签
        public static Regex RichTextNoparseRegex = new Regex(@"<noparse(?:=(.*?))?>(.*?)(?:</noparse>|$)", RegexOptions.Multiline);
        // 18. No Break 
        // 不换行
        public static Regex RichTextNobrRegex = new Regex(@"<nobr(?:=(.*?))?>(.*?)(?:</nobr>|$)", RegexOptions.Multiline);
        // 19. Page 
        // 定义一个新页
        public static Regex RichTextPageRegex = new Regex(@"<page(?:=(.*?))?>(.*?)(?:</page>|$)", RegexOptions.Multiline);
        // 20. Position 
        // 基于零点偏移（left|right|center|justify）
        public static Regex RichTextPosRegex = new Regex(@"<pos=(.*?)>(.*?)(?:</pos>|$)", RegexOptions.Multiline);
        // 21. Size 
        // 字体大小（可以是绝对或相对值）
        public static Regex RichTextSizeRegex = new Regex(@"<size=(.*?)>(.*?)(?:</size>|$)", RegexOptions.Multiline);
        // 22. Space 
        // 增加额外的水平空间
        public static Regex RichTextSpaceRegex = new Regex(@"<space=(.*?)>(.*?)(?:</space>|$)", RegexOptions.Multiline);
        // 23. Sprite 
        // 从子图集包含的精灵
        public static Regex RichTextSpriteRegex = new Regex(@"<sprite=(.*?)>(.*?)(?:</sprite>|$)", RegexOptions.Multiline);
        // 24. Strikethrough 
        // 删除线
        public static Regex RichTextSRegex = new Regex(@"<s(?:=(.*?))?>(.*?)(?:</s>|$)", RegexOptions.Multiline);
        // 25. Underline 
        // 下划线
        public static Regex RichTextURegex = new Regex(@"<u(?:=(.*?))?>(.*?)(?:</u>|$)", RegexOptions.Multiline);
        // 26. Style 
        // 使用预定义的样式
        public static Regex RichTextStyleRegex = new Regex(@"<style=(.*?)>(.*?)(?:</style>|$)", RegexOptions.Multiline);
        // 27. Subscript 
        // 下标
        public static Regex RichTextSubRegex = new Regex(@"<sub(?:=(.*?))?>(.*?)(?:</sub>|$)", RegexOptions.Multiline);
        // 28. Superscript 
        // 上标
        public static Regex RichTextSupRegex = new Regex(@"<sup(?:=(.*?))?>(.*?)(?:</sup>|$)", RegexOptions.Multiline);
        // 29. Vertical 
        // 垂直偏移
        public static Regex RichTextVoffsetRegex = new Regex(@"<voffset=(.*?)>(.*?)(?:</voffset>|$)", RegexOptions.Multiline);
        // 30. Width 
        // 文本宽度
        public static Regex RichTextWidthRegex = new Regex(@"<width=(.*?)>(.*?)(?:</width>|$)", RegexOptions.Multiline);
        #endregion
        #region 正则扩展

        /// <summary>
        /// 逐行解析Obj文本中的顶点
        /// </summary>
        /// <param name="data"> Obj文本行 </param>
        /// <returns> 所有点的集合 </returns>
        internal static IEnumerable<Vector3> ParseMeshPoints(List<string> data)
        {
            // Non-vertex lines are skipped; points come out lazily in line order.
            foreach(var v in  data)
            {
                if(MacroRegex.TryParseObjMeshPoint(v,out var result))
                    yield return result;
            }
        }

        /// <summary>
        /// The pattern is anchored at both ends, so the whole string must be one name: [order
        /// items], "col", `col`, or letters, digits and underscores not starting with a digit.
        /// "1abc" and "a b" fail, and a null string makes IsMatch throw.
        /// </summary>
        public static bool IsLegalName(this string data) => SqlLegalName.IsMatch(data);

        /// <summary>
        /// 文本匹配得到的组返回
        /// </summary>
        public static bool MatchRichText(Regex regex, string data, out string value, out string block)
        {
            // Null or empty input returns false with both outputs empty before the regex runs.
            // Only the first match is read: group 1 is the tag's value and group 2 its content, so
            // "<link=id1>Go</link>" gives value "id1" and block "Go".
            if(!string.IsNullOrEmpty(data))
            {
                Match match = regex.Match(data);
                if (match.Success)
                {
                    value = match.Groups[1].Value;
                    block = match.Groups[2].Value;
                    return true;
                }
            }
            value = string.Empty; block = string.Empty;
            return false;
        }
        /// <summary>
        /// Same null and empty guard, but it only reports whether any tag occurs.
        /// </summary>
        static bool MatchRichText(Regex regex, string data)
        {
            if (!string.IsNullOrEmpty(data))
            {
                return regex.IsMatch(data);
            }
            return false;
        }
        public static IEnumerable<(string, string)> MatchesRichTextLinkID(this string data)
        {
            // Yields one (id, content) pair per link tag in text order. The body runs on first
            // enumeration, so a null string throws at that point, because Regex.Matches rejects
            // null.
            var matches = RichTextLinkRegex.Matches(data);
            foreach (Match item in matches)
                if(item.Success) yield return (item.Groups[1].Value, item.Groups[2].Value);
        }
        public static bool MatchRichTextLinkID(this string data, out string id, out string block) => MatchRichText(RichTextLinkRegex, data, out id, out block);
        public static bool MatchRichTextLinkID(this string data) => MatchRichText(RichTextLinkRegex, data);
        #endregion

        #region 正则替换

        /// <summary>
        /// Output is built only from the template and the first match's groups; input text outside
        /// the match is not carried over. Example: pattern (\w+)@(\w+), input "me@host" and
        /// template "$2/$1" give "host/me".
        /// </summary>
        public static bool RegexReplace(Regex regex, string input, string replace, out string output)
        {
            var inputMatch = regex.Match(input);
            if (inputMatch.Success)
            {
                output = RegexReplace(inputMatch.Groups, replace);
                return true;
            }
            output = string.Empty;
            return false;
        }
        /// <summary>
        /// Yields one filled-in template per match, in match order; as in the single-match
        /// overload, input text between matches is not returned.
        /// </summary>
        public static IEnumerable<string> RegexReplace(Regex regex, string input, string replace)
        {
            var inputMatch = regex.Matches(input);
            foreach(Match match in inputMatch)
            {
                if (match.Success)
                {
                    yield return RegexReplace(match.Groups, replace);
                }
            }
        }
        /// <summary>
        /// A new Regex is built on every access. Singleline lets (.*) span lines, so text on other
        /// lines than the token is kept.
        /// </summary>
        public static Regex ReplaceRegex => new Regex(@"(.*)\$(\d+)(.*)", RegexOptions.Singleline);
        /// <summary>
        /// Replaces the last $n token with the text of group n (the greedy (.*) finds the last one)
        /// and recurses into the text before it, so every token is replaced once; inserted group
        /// text is kept as it is. Example: "a$1b" with group 1 "X" gives "aXb".
        /// </summary>
        public static string RegexReplace(GroupCollection inputMatch, string replace)
        {
            // A template with no $ followed by digits comes back unchanged, which also ends the
            // recursion.
            var match = ReplaceRegex.Match(replace);
            if (!match.Success) return replace;
            StringBuilder stringBuilder = default;
            // The pooled builder is taken before the recursive call below, so each recursion level
            // holds its own builder until it releases it.
            MacroMath.StringBuilderPool.Get(ref stringBuilder);
            stringBuilder.Append(RegexReplace(inputMatch, match.Groups[1].Value));
            // All digits after the $ form one index, so $12 means group 12. $0 inserts the whole
            // match, and a number with no such group inserts an empty string, because
            // GroupCollection returns an unsuccessful empty group for it.
            int index = int.Parse(match.Groups[2].Value);
            stringBuilder.Append(inputMatch[index].Value);
            stringBuilder.Append(match.Groups[3].Value);
            replace = stringBuilder.ToString();
            MacroMath.StringBuilderPool.Release(stringBuilder);
            return replace;
        }
        #endregion
        /// <summary>
        /// Regex.Match never returns null, so match is set on both paths. A null data makes
        /// Regex.Match throw, so the Try methods built on this throw for null rather than returning
        /// false.
        /// </summary>
        static bool TryMatch(Regex regex, string data, out Match match)
        {
            match = regex.Match(data);
            if (!match.Success) return false;
            return true;
        }
    }
}
