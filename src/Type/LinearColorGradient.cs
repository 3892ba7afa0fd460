/*
 * Keeps a list of colour stops sorted by x and returns a colour for any x by blending the two
 * stops around it. The add and set methods insert new stops at their sorted place, which keeps the
 * order that GetColor relies on.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using DranoBex.Runtime.MacroLibrary;
using System;
using Newtonsoft.Json;

namespace DranoBex.Runtime.Type
{
    [Serializable]
    public class LinearColorGradient
    {
        /// <summary>
        /// One stop: position x and the colour there.
        /// </summary>
        [Serializable]
        public struct ColorPair
        {
            public float x;
            public Color color;
            public ColorPair(float x, Color color)
            {
                this.x = x;
                this.color = color;
            }
        }

        [SerializeField]
        private List<ColorPair> colorGradient =   new List<ColorPair>(){new ColorPair{x = 0, color = Color.white}};
        /// <summary>
        /// Builds a new instance on each access, so callers can change it without affecting others.
        /// </summary>
        public static LinearColorGradient DefualtColor => new LinearColorGradient{colorGradient = new List<ColorPair>(){new ColorPair{x = 0, color = Color.white}}};
        public Color this[float x]
        {
            get => GetColor(colorGradient, x);
            // Assigning through the indexer replaces the colour of a stop at exactly x, or inserts
            // a new stop there.
            set => SetColor(value, x);
        }
        /// <summary>
        /// A read-only view of the stops that is left out of JSON serialization.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<ColorPair> ColorGradient => colorGradient;

        /// <summary>
        /// Expects colors sorted by x. Below the first stop it returns that stop's colour, and
        /// above the last stop the last stop's colour. An empty sequence returns a default Color
        /// with every channel at zero.
        /// </summary>
        public static Color GetColor(IEnumerable<ColorPair> colors, float x)
        {
            // Trace with stops (0, black) and (1, white) and x = 0.25: the first stop fails x <= 0
            // and becomes left; the second passes, and t = (0.25 - 0) / (1 - 0) = 0.25 goes to
            // BezierCurve1 with black and white.
            var enter =     false; // 表明已经使用了左边界
            var left =      new ColorPair();
            var right =     new ColorPair();
            var color =     new Color();
            foreach(var value in colors)
            {
                if(x <= value.x)
                {
                    right =                     value;
                    // When x is at or below the first stop there is no left stop, so that stop's
                    // colour is returned unblended.
                    if(enter)
                        MacroCurve.BezierCurve1(left.color, right.color, (x - left.x) / (right.x - left.x), out color);
                    else
                        color =                 right.color;
                    break;
                }
                left =                      value;
                enter =                     true;
                color =                     value.color;
            }
            return color;
        }
        public Color GetColor(float x) => GetColor(colorGradient, x);
        /// <summary>
        /// Inserts before the first stop whose x is larger, keeping the list sorted. When a stop
        /// already sits at exactly x the call changes nothing. Example: with stops at 0 and 1,
        /// AddColor(c, 0.5) inserts at index 1.
        /// </summary>
        public void AddColor(Color color, float x)
        {
            for(int i = 0; i < colorGradient.Count; i++)
            {
                if(colorGradient[i].x >= x)
                {
                    if(colorGradient[i].x == x)return;
                    colorGradient.Insert(i, new ColorPair(x, color));
                    return;
                }
            }
            colorGradient.Add(new ColorPair(x, color));
        }
        /// <summary>
        /// Like AddColor, but a stop at exactly x has its colour replaced instead of being left
        /// alone.
        /// </summary>
        public void SetColor(Color color, float x)
        {
            for(int i = 0; i < colorGradient.Count; i++)
            {
                if(colorGradient[i].x >= x)
                {
                    if(colorGradient[i].x == x)
                    {
                        // ColorPair is a struct, so the element is copied, changed and written
                        // back to the list.
                        var value = colorGradient[i];
                        value.color = color;
                        colorGradient[i] = value;
                    }
                    else
                    {
                        colorGradient.Insert(i, new ColorPair(x, color));
                    }
                    return;
                }
            }
            colorGradient.Add(new ColorPair(x, color));
        }
        /// <summary>
        /// Needs an exact float match and removes at most one stop; an x with no stop changes
        /// nothing.
        /// </summary>
        public void RemoveColor(float x)
        {
            for(int i = 0; i < colorGradient.Count; i++)
            {
                if(colorGradient[i].x == x)
                {
                    colorGradient.RemoveAt(i);
                    break;
                }
            }
        }
        /// <summary>
        /// With no stops, GetColor returns a Color with every channel at zero.
        /// </summary>
        public void CleanColor()
        {
            colorGradient.Clear();
        }
        public void CopyColorGradient(LinearColorGradient color)
        {
            // ToList makes a new list of struct values, so later edits to either gradient do not
            // reach the other.
            colorGradient =             color.colorGradient.ToList();
        }
    }
}
