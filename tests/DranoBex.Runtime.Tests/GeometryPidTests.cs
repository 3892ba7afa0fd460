/*
 * Exercises PIDController, which sums a proportional term, an integral term and a smoothed
 * derivative term for each step of a given length. It carries integral and derivative state
 * between calls until Reset is called. It clamps its output and its integral, raises a zero step
 * to 1e-6, and can turn a NaN result into 0. It also offers an overload that feeds its own last
 * output back in as the measured value.
 */
using DranoBex.Runtime.MacroLibrary;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    public class GeometryPidTests
    {
        // kp 0.2, ki 0.5, kd 0.001, steps of 0.1 s toward 1 from 0:
        // error 1, integral 0.1, derivative 0.1 * (3 / 0.2) = 1.5: 0.2 + 0.05 + 0.0015 = 0.2515.
        // Then from 0.5: error 0.5, integral 0.15, derivative 0.1 * ((1.5 - 4) / 0.2) + 0.9 * 1.5 = 0.1: 0.1 + 0.075 + 0.0001 = 0.1751.
        [Fact]
        public void CalculateSumsTheThreeTermsAndResetStartsAfresh()
        {
            var pid = new PIDController(0.2, 0.5, 0.001);
            Assert.Equal(0.2515, pid.Calculate(1, 0, 0.1), 9);
            Assert.Equal(0.1751, pid.Calculate(1, 0.5, 0.1), 9);
            // Reset clears the carried integral and derivative, so the first step repeats exactly.
            pid.Reset();
            Assert.Equal(0.2515, pid.Calculate(1, 0, 0.1), 9);

            // An error rising 0.1 each 0.1 s has a derivative of 1; the smoothed D term nears it.
            var ramp = new PIDController(0, 0, 1);
            double d = 0;
            for (int i = 1; i <= 30; i++) d = ramp.Calculate(0.1 * i, 0, 0.1);
            // The smoothed derivative approaches the true value of 1 from below rather than
            // reaching it at once.
            Assert.InRange(d, 0.9, 1);

            pid.SetTunings(0.4, 0, 0);
            // Only the new kp acts here: 0.4 * (1 - 0.5) = 0.2.
            Assert.Equal(0.2, pid.Calculate(1, 0.5, 0.1), 9);
        }

        [Fact]
        public void OutputAndIntegralAreClampedAndTheStepIsKeptPositive()
        {
            // 10 * 1 = 10 is held at an output limit of 1.
            Assert.Equal(1, new PIDController(10, 0, 0).Calculate(1, 0, 0.1), 9);

            var windup = new PIDController(0, 1, 0) { integralClamp = 0.05 };
            // One step would add 1 * 0.1 to the integral, but it is held at 0.05, and the second
            // step stays there as well.
            Assert.Equal(0.05, windup.Calculate(1, 0, 0.1), 9);
            Assert.Equal(0.05, windup.Calculate(1, 0, 0.1), 9);

            // A zero step becomes 1e-6, so the integral term is 1 * 1e-6.
            Assert.Equal(1e-6, new PIDController(0, 1, 0).Calculate(1, 0, 0), 12);
        }

        [Fact]
        public void NaNIsZeroedOnlyWhenKeptSafe()
        {
            Assert.Equal(0, new PIDController(1, 1, 1).Calculate(1, double.NaN, 0.1), 9);
            // Passing false returns the NaN as computed.
            Assert.True(double.IsNaN(new PIDController(1, 1, 1).Calculate(1, double.NaN, 0.1, false)));

            // After a safe NaN step the integral is 0 again, so the next step is plain.
            var pid = new PIDController(0, 1, 0);
            pid.Calculate(1, double.NaN, 0.1);
            // An error of 1 over 0.1 s gives an integral of 0.1, with no NaN carried over.
            Assert.Equal(0.1, pid.Calculate(1, 0, 0.1), 9);
        }

        [Fact]
        public void SelfFedLoopUsesEachOutputAsTheNextActualAndCanLog()
        {
            var pid = new PIDController(0.5, 0, 0) { EnableDiagnostics = true };
            var log = TestLog.Capture(() =>
            {
                // The first actual value is 0, giving 0.5 * (1 - 0) = 0.5. The second call uses
                // that 0.5 as its actual value, giving 0.5 * 0.5 = 0.25.
                Assert.Equal(0.5, pid.Calculate(1, 0.1), 9);
                Assert.Equal(0.25, pid.Calculate(1, 0.1), 9);
            });
            // With diagnostics on, each call logs one line that starts with the P term.
            Assert.Equal(2, log.Split("[Log] P:").Length - 1);
        }
    }
}
