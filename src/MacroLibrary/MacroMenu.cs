/*
 * Formats groups of typed values for display. A MacroMenu holds defaults and a list of ValueAppear
 * groups, and each group owns counters created by its AddCounter overloads. Each counter takes its
 * format, empty-value text and truncation string from itself first, then from its group, then from
 * the menu. A group renders its counters through a TextBlockBuilder when one is given, or
 * otherwise by joining their strings. Typed setters can clamp and step-round values, while the
 * object overloads convert without clamping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DranoBex.Runtime.MacroLibrary
{

	public class MacroMenu
	{
		[Serializable]
		public class ValueAppear
		{
			public string Name;
			/// <summary>
			/// Each Appear property returns the group's own setting unless that setting is empty
			/// and a menu is attached, in which case the menu's setting is used; with no menu, an
			/// empty own setting is returned unchanged.
			/// </summary>
			protected internal string AppearNullableValue => !string.IsNullOrEmpty(NullableValue) || Parent == null ? NullableValue : Parent.NullableValue;
			protected internal string AppearFormat => !string.IsNullOrEmpty(Format) || Parent == null ? Format : Parent.Format;
			protected internal string AppearReplaceTruncateString => !string.IsNullOrEmpty(ReplaceTruncateString) || Parent == null ? ReplaceTruncateString : Parent.ReplaceTruncateString;
			public string NullableValue = null;
			public string Format = null;
			public string ReplaceTruncateString = null;
			public string JoinStart = string.Empty;
			public string JoinEnd = string.Empty;
			public string JoinInterval = ", ";
			protected MacroMenu Parent;
			protected internal UnityEngine.Object Context;
			protected MacroMath.TextBlockBuilder Blocker;
			protected List<ObjectCounter> Values = new List<ObjectCounter>();
			public ValueAppear(MacroMenu parent, UnityEngine.Object context = null, MacroMath.TextBlockBuilder blocker = null, string joinStart = "", string joinEnd = "", string joinInterval = ", ")
			{
				this.Parent = parent;
				this.Blocker = blocker;
				this.Context = context;
				this.JoinStart = joinStart;
				this.JoinEnd = joinEnd;
				this.JoinInterval = joinInterval;
			}
			/// <summary>
			/// The counter is linked to this group before it is returned so its fallbacks work. The
			/// "--" default lands on the counter's own NullableValue, which IntCounter and
			/// StringCounter print directly.
			/// </summary>
			public NumberCounter AddCounter(float value, float min = float.MinValue, float max = float.MaxValue, float step = 1, bool clampValue = false, string format = null, string nullableValue = "--")
			{
				var numberCounter = new NumberCounter(value, min, max, step);
				numberCounter.ClampValue = clampValue;
				numberCounter.Parent = this;
				numberCounter.Format = format;
				numberCounter.NullableValue = nullableValue;
				Values.Add(numberCounter);
				return numberCounter;
			}
			public IntCounter AddCounter(int value, int min = Int32.MinValue, int max = Int32.MaxValue, int step = 1, bool clampValue = false, string format = null, string nullableValue = "--")
			{
				var intCounter = new IntCounter(value, min, max, step);
				intCounter.ClampValue = clampValue;
				intCounter.Parent = this;
				intCounter.Format = format;
				intCounter.NullableValue = nullableValue;
				Values.Add(intCounter);
				return intCounter;
			}
			public StringCounter AddCounter(string value, int max = int.MaxValue, string replaceTruncateString = null, bool clampValue = false, string format = null, string nullableValue = "--")
			{
				var stringCounter = new StringCounter(value, max, replaceTruncateString);
				stringCounter.ClampValue = clampValue;
				stringCounter.Parent = this;
				stringCounter.Format = format;
				stringCounter.NullableValue = nullableValue;
				Values.Add(stringCounter);
				return stringCounter;
			}
			public override string ToString()
			{
				// With a builder, the raw values rather than their formatted strings are passed as
				// parameters, so counter formats don't apply.
				if (Blocker != null) return Blocker.SetParamters(Values.Select(a => a.GetObjectValue()).ToArray()).ToString();
				else if (Values != null)
				{
					// No counters gives the inherited empty-value text, and one counter gives its
					// own string without JoinStart or JoinEnd. Two or more are joined with
					// JoinStart, JoinEnd and JoinInterval.
					if (Values.Count <= 0) return AppearNullableValue;
					else if (Values.Count == 1) return Values[0].ToString();
					return MacroMath.Join(Values, a => a.ToString(), JoinStart, JoinEnd, JoinInterval);
				}
				return AppearNullableValue;
			}
		}
		[Serializable]
		public abstract class ObjectCounter
		{
			/// <summary>
			/// Format falls back to the group and then the menu; for example, a NumberCounter
			/// holding 3.14159 with no format of its own prints "3.14" through the menu's "0.##".
			/// </summary>
			protected internal string CounterFormat => !string.IsNullOrEmpty(Format) || Parent == null ? Format : Parent.AppearFormat;
			/// <summary>
			/// Unlike Format, the counter's own NullableValue is ignored here whenever a group is
			/// attached.
			/// </summary>
			protected internal string CounterNullableValue => Parent == null ? NullableValue : Parent.AppearNullableValue;
			public MacroMenu.ValueAppear Parent;
			public string Format = null;
			public string NullableValue = null;
			public bool ClampValue = false;
			public abstract void SetValue(object newValue);
			public abstract object GetObjectValue();
		}
		/// <summary>
		/// 基础数值计数器，你可以创建一个值来快速开始
		/// </summary>
		/// <typeparam name="T"></typeparam>
		[Serializable]
		public class ValueCounter<T> : ObjectCounter
		{
			public T Value;
			public T Min;
			public T Max;
			public T Step;
			public float RoundDir = 0.5f;
			public ValueCounter(T value, T min, T max, T step)
			{
				this.Value = value;
				this.Min = min;
				this.Max = max;
				this.Step = step;
			}
			public virtual void SetValue(T newValue)
			{
				this.Value = newValue;
			}
			public override void SetValue(object newValue)
			{
				if (newValue is T value) this.Value = value;
			}
			public virtual T GetValue()
			{
				return Value;
			}
			public override object GetObjectValue()
			{
				return Value;
			}
			/// <summary>
			/// A null Value prints CounterNullableValue; a value-type T never takes that branch.
			/// </summary>
			public override string ToString() => Value == null ? CounterNullableValue : Value.ToString();
		}
		[Serializable]
		public class NumberCounter : ValueCounter<float>
		{
			public NumberCounter(float value, float min, float max, float step) : base(value, min, max, step)
			{
			}
			public override string ToString() => Value.ToString(CounterFormat);
			/// <summary>
			/// Clamping happens only when ClampValue is set: the value is limited to Min..Max and
			/// then passed with Step to MacroMath.RoundToAny.
			/// </summary>
			public override void SetValue(float newValue)
			{
				if (ClampValue)
				{
					newValue = MacroMath.Clamp(newValue, Min, Max);
					newValue = MacroMath.RoundToAny(newValue, Step, 1);
				}
				base.SetValue(newValue);
			}
			public override void SetValue(object newValue)
			{
				// This overload assigns straight to Value, so ClampValue, Min, Max and Step are
				// not applied. A failed conversion is logged with the group's context, and Value
				// keeps its old content.
				if (newValue is float value)
				{
					this.Value = value;
				}
				else
				{
					try
					{
						this.Value = Convert.ToSingle(newValue);
					}
					catch (Exception e)
					{
						RalneviaLogger.CCException(e, Parent.Context);
					}
				}
			}
			public override float GetValue()
			{
				return base.GetValue();
			}
			public override object GetObjectValue()
			{
				return base.GetObjectValue();
			}
		}
		[Serializable]
		public class IntCounter : ValueCounter<int>
		{
			public IntCounter(int value, int min, int max, int step) : base(value, min, max, step)
			{
			}
			public override string ToString()
			{
				// An out-of-range value prints the counter's own NullableValue, "--" when made by
				// AddCounter; for example, Value 12 with Min 0 and Max 10. This check runs whether
				// or not ClampValue is set.
				if (Value < Min || Value > Max) return NullableValue;
				return Value.ToString(CounterFormat);
			}
			public override void SetValue(int newValue)
			{
				if (ClampValue)
				{
					newValue = MacroMath.Clamp(newValue, Min, Max);
					// RoundToAny's result is cast back to int, dropping any fraction.
					newValue = (int)MacroMath.RoundToAny(newValue, Step, 1);
				}
				base.SetValue(newValue);
			}
			public override void SetValue(object newValue)
			{
				if (newValue is int value)
				{
					this.Value = value;
				}
				else
				{
					try
					{
						// Convert.ToInt32 rounds ties to the nearest even integer, so 2.5 becomes
						// 2. It throws on text that isn't an integer, and that exception is
						// logged.
						this.Value = Convert.ToInt32(newValue);
					}
					catch (Exception e)
					{
						RalneviaLogger.CCException(e, Parent.Context);
					}
				}
			}
			public override int GetValue()
			{
				return base.GetValue();
			}
			public override object GetObjectValue()
			{
				return base.GetObjectValue();
			}
		}
		[Serializable]
		public class StringCounter : ValueCounter<string>
		{
			public string ReplaceTruncateString;
			/// <summary>
			/// Reads Parent without a null check, so the counter must be attached to a group; an
			/// empty own string falls back to the group and then the menu's "...".
			/// </summary>
			protected string valueTruncateString => string.IsNullOrEmpty(ReplaceTruncateString) ? Parent.AppearReplaceTruncateString : ReplaceTruncateString;
			public int MaxLength = 256;
			/// <summary>
			/// Min, Max and Step have no meaning for text and are left null; MaxLength from the
			/// constructor replaces the 256 default.
			/// </summary>
			public StringCounter(string value, int maxLength, string replaceTruncateString) : base(value, null, null, null)
			{
				this.MaxLength = maxLength;
				this.ReplaceTruncateString = replaceTruncateString;
			}
			public override string ToString()
			{
				// Null or empty text prints the counter's own NullableValue rather than the
				// inherited one.
				if (string.IsNullOrEmpty(Value)) return NullableValue;
				return Value.ToString();
			}
			public override void SetValue(string newValue)
			{
				if (ClampValue)
				{
					newValue = MacroMath.LimitStringLength(newValue, MaxLength, valueTruncateString);
				}
				base.SetValue(newValue);
			}
			public override void SetValue(object newValue)
			{
				// Any object is stored by its ToString with no length limit, even when ClampValue
				// is set.
				this.Value = newValue.ToString();
			}
			public override string GetValue()
			{
				return base.GetValue();
			}
			public override object GetObjectValue()
			{
				return base.GetObjectValue();
			}
		}
		/// <summary>
		/// Menu-level defaults, the last step of every fallback chain.
		/// </summary>
		public string NullableValue = "--";
		public string Format = "0.##";
		public string ReplaceTruncateString = "...";
		
		public List<ValueAppear> MacroMenus = new List<ValueAppear>();
	}
}
