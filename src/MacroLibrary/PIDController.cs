/*
 * Computes a clamped PID output each step from the error between a set point and a measured value.
 * The integral, the last two errors and a filtered derivative persist between calls, so Calculate
 * must run once per step in time order, with Reset when the loop restarts. The integral is clamped
 * to ±integralClamp and the output to ClampMin..ClampMax, ±1 by default.
 */
using System;
using UnityEngine;

namespace DranoBex.Runtime.MacroLibrary
{
    /// <summary>
    /// PID控制器
    /// </summary>
    [System.Serializable]
    public class PIDController
    {
        public double kp;
        public double ki;
        public double kd;

        public double integralClamp = 100.0;

        private double lastError;
        private double prevLastError;
        private double lastDerivative;
        private double integral;
        [SerializeField]
        private double actualValue;

        [SerializeField]
        double ClampMin = -1.0, ClampMax = 1.0;


        public bool EnableDiagnostics;

        public PIDController(double kp, double ki, double kd)
        {
            this.kp = kp;
            this.ki = ki;
            this.kd = kd;

            this.lastError = 0;
            this.integral = 0;
        }




        public double Calculate(double setPoint, double actualValue, double deltaTime, bool keepSafty = true)
        {
            // A non-positive step becomes one microsecond, so the derivative division stays
            // finite.
            if (deltaTime <= 0) deltaTime = 1e-06;

            double error = setPoint - actualValue;

            integral += error * deltaTime;
            // With the default clamp of 100, a constant error of 1 at dt 0.1 saturates the
            // integral after 1000 steps.
            integral = Math.Min(Math.Max(integral, -integralClamp), integralClamp);
            if (keepSafty)
                integral = double.IsNaN(integral) ? 0.0 : integral;

            // 使用三点平滑微分
            double derivative = (3 * error - 4 * lastError + prevLastError) / (2 * deltaTime);
            // Keeps 90% of the previous derivative; after Reset, error 1 and dt 0.1 give a raw
            // value of 3/0.2 = 15, filtered to 1.5.
            derivative = 0.1 * derivative + 0.9 * lastDerivative;
            if (keepSafty)
                derivative = double.IsNaN(derivative) ? 0.0 : derivative;

            lastDerivative = derivative;
            prevLastError = lastError;
            lastError = error;



            double output = kp * error + ki * integral + kd * derivative;
            if (keepSafty)
                output = double.IsNaN(output) ? 0.0 : output;

            // With keepSafty false, a NaN passes through Math.Min and Math.Max unchanged and is
            // returned.
            output = Math.Min(Math.Max(output, ClampMin), ClampMax);

            if (EnableDiagnostics)
            {
                Debug.Log($"P:{kp * error:F2} I:{ki * integral:F2} D:{kd * derivative:F2} " +
                         $"Out:{output:F2} Err:{error:F2} Int:{integral:F2}");

            }


            return output;
        }
        public double Calculate(double setPoint, double deltaTime, bool keepSafty = true)
        {
            // The stored value is both measurement and output, so the controller drives its own
            // last output toward setPoint; Reset leaves it unchanged.
            this.actualValue = Calculate(setPoint, this.actualValue, deltaTime, keepSafty);

            return this.actualValue;
        }

        public void SetTunings(double kp, double ki, double kd)
        {
            this.kp = kp;
            this.ki = ki;
            this.kd = kd;
        }

        public void Reset()
        {
            lastError = 0;
            prevLastError = 0;
            lastDerivative = 0;
            integral = 0;
        }
    }
}
