/*
 * Holds every setting for one rich text block as a copyable struct, from layout and styling to
 * value, number range, formatting and conditional-branch inputs. The name constructor fills
 * working defaults, while Empty is the all-default struct that SetDifferenceByEmpty uses as its
 * reference, so only fields of the incoming value that differ from Empty overwrite this one. Field
 * values are read and written by name through reflection snapshots, which also feed the hash code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DranoBex.Runtime.MacroLibrary;
using static DranoBex.Runtime.MacroLibrary.MacroMath;
using DranoBex.Runtime.Type.Base;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Pool;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace DranoBex.Runtime.Type.SpatialAlgorithm
{
    public struct TextBlockParam
    {
        public RichTextUnits Units;
        public AlignBlock.Align Align;
        public Color Color;
        public string ColorString;
        public Color MarkColor;
        public float TextSize;
        public float CharacterPitchSpace;
        public float Space;
        public float LineHeight;
        public float LineIndent;
        public float Margin;
        public float MarginLeft;
        public float MarginRight;
        public float Width;
        public float Pos;
        public float Voffset;
        public string Font;
        public string FontMaterial;
        public string ID;
        public string Style;
        public Color SpriteColor;
        public string Sprite;
        public int SpriteIndex;
        public string SpriteSubName;
        public string Name;
        public string StringValue;
        public double NumberValue;
        public double NumberMinValid;
        public double NumberMaxValid;
        public TimingStamp TimeValue;
        public string ValueFormate;
        public bool enableInvalidValue;
        public string InvalidString;
        public Func<bool> ConditionAction;
        public TextBlockBuilder TrueBlock;
        public TextBlockBuilder FlaseBlock;
        public Func<string> GetString;

        public static TextBlockParam Empty
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            get => empty;
        }
        /// <summary>
        /// Default goes through the constructor, so it differs from Empty: it has TextSize 18,
        /// white colors and ValueFormate "0.##", where Empty has zeros and nulls.
        /// </summary>
        public static TextBlockParam Default => new TextBlockParam("");
        public TextBlockParam(string name)
        {
            Units = RichTextUnits.pixel;
            Align = AlignBlock.Align.left;
            Color = Color.white;
            ColorString = string.Empty;
            MarkColor = Color.white;
            TextSize = 18;
            CharacterPitchSpace = 0;
            Space = 0;
            LineHeight = 0;
            LineIndent = 0;
            Margin = 0;
            MarginLeft = -1;
            MarginRight = -1;
            Width = 0;
            Pos = 0;
            Voffset = 0;
            Font = string.Empty;
            FontMaterial = string.Empty;
            ID = string.Empty;
            Style = string.Empty;
            SpriteColor = Color.white;
            Sprite = string.Empty;
            SpriteIndex = 0;
            SpriteSubName = string.Empty;

            Name = name; 
            StringValue = string.Empty;
            NumberValue = 0;
            // The valid range starts as the whole double range, so no number falls outside it
            // until the range is narrowed.
            NumberMinValid = double.MinValue;
            NumberMaxValid = double.MaxValue;
            TimeValue = TimingStamp.ZeroDatetime;
            ValueFormate = "0.##";
            enableInvalidValue = true;
            InvalidString = "--";

            // The delegates start as lambdas returning false and an empty string, so they are not
            // null after this constructor.
            ConditionAction = () => false;
            TrueBlock = null;
            FlaseBlock = null;
            GetString = () => string.Empty;
        }

        public TextBlockParam SetDifferenceByEmpty(TextBlockParam param)
        {
            // A pooled dictionary, filled with this value's fields by name and returned to the
            // pool only after the fields are written back.
            var selfDic = CollectionPool<Dictionary<string, object>, KeyValuePair<string, object>>.Get();
            MacroMath.ForEachDo(MacroReflection.GetFieldsAnonymousSnapshoot(this), a => selfDic.Add(a.Key, a.Value));
            var otherFields = MacroReflection.GetFieldsAnonymousSnapshoot(param);
            // Pairs Empty's fields with param's by position and keeps a pair only when the names
            // match and param's value differs from Empty's. For example, param.TextSize 24 against
            // 0 overwrites this TextSize, while a param Color left at default keeps this Color.
            // Strings set to string.Empty differ from Empty's null, so they do overwrite.
            foreach (var refTuple in emptyFieldsAnoymousSnapshoot
                .Zip(otherFields, (emptyRef, otherRef) =>
                    (empty: emptyRef, other: otherRef)).Where(a =>
                    a.empty.Key == a.other.Key && !object.Equals(a.empty.Value, a.other.Value)))
            {
                selfDic[refTuple.other.Key] = refTuple.other.Value;
            }

            // Written into one boxed copy that is then copied back; passing this directly boxes a
            // copy whose writes this never sees.
            object boxed = this;
            MacroReflection.SetFieldsFromAnonymousSnapshoot(boxed, selfDic);
            this = (TextBlockParam)boxed;
            CollectionPool<Dictionary<string, object>, KeyValuePair<string, object>>.Release(selfDic);
            // Returns a copy of the updated value; the variable the method was called on has
            // changed too, since this is assigned above.
            return this;
        }

        /// <summary>
        /// This field is only set by its initializer, so Empty is always the plain default of the
        /// struct.
        /// </summary>
        private static TextBlockParam empty = default;
        /// <summary>
        /// Taken once from Empty when the type initializes; empty is declared first, so its
        /// initializer has already run.
        /// </summary>
        private static List<KeyValuePair<string, object>> emptyFieldsAnoymousSnapshoot = MacroReflection
            .GetFieldsAnonymousSnapshoot(Empty).ToList();


        public override int GetHashCode()
        {
            // XORs the hash of each field value, with null counting as 0, so two fields holding
            // equal values cancel out: MarginLeft and MarginRight both at -1 add nothing.
            return MacroMath.Merge(MacroReflection.GetFieldsAnonymousSnapshoot(this),
                a => a.Value?.GetHashCode() ?? 0, (a, b) => a ^ b);
        }
    }
}
