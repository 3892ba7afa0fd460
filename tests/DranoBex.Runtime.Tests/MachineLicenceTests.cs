/*
 * Tests refusal of bad codes, time-window checks and host filtering for RalneviaValidation and
 * Recognition. Codes that are empty or encrypted under another key come back false, with a null
 * out value and a logged warning that Capture collects. Permission start and end ticks on LocalMID
 * decide whether the validation holds. The result of the filtering rule depends on the static
 * RalneviaValidation.Instance, so the test that changes it puts the previous value back in a
 * finally block.
 */
using System;
using DranoBex.Runtime.MachineID;
using DranoBex.Runtime.MachineID.Restrictedly;
using DranoBex.Runtime.Type;
using SerializerHelper;
using Xunit;
using static DranoBex.Runtime.Tests.TestLog;

namespace DranoBex.Runtime.Tests
{
    /// <summary>
    /// Gives the tests a public static way to call IsFilteringRuleObject, which is reachable only
    /// from a type derived from WeaklyMonoBase.
    /// </summary>
    public class MachineFilterProbe : WeaklyMonoBase
    {
        public static bool Filtered() => IsFilteringRuleObject();
    }

    public class MachineLicenceTests
    {
        const string Key = "licence-test-key";

        [Fact]
        public void AnEmptyCodeIsRefusedWithItsWarning()
        {
            bool ok = true;
            // The out variable starts non-null so that the later Assert.Null proves
            // GetValidationCode overwrites it with null when it refuses the code.
            RalneviaValidation target = new RalneviaValidation();
            string log = Capture(() => ok = RalneviaValidation.GetValidationCode("", Key, out target));

            Assert.False(ok);
            Assert.Null(target);
            Assert.Contains("[Warning] 识别码不能为空！", log);
        }

        [Fact]
        public void ACodeThatDoesNotOpenWithTheKeyIsRefused()
        {
            // The code is packed the way a valid one would be: gzip-compressed to base64, then
            // AES-encrypted. Only the key differs from Key, so the key mismatch is the only reason
            // it can fail.
            var code = CompressHelper.AESHelper.EncryptStringAES(CompressHelper.GzipHelper.CompressStringToBase64("payload"), "another key");
            bool ok = true;
            RalneviaValidation target = null;
            string log = Capture(() => ok = RalneviaValidation.GetValidationCode(code, Key, out target));
            Assert.False(ok);
            Assert.Null(target);
            Assert.Contains("[Warning] 给定的识别码无效，请重试", log);
        }

        [Fact]
        public void ValidationsOutsideTheirTimeWindowFail()
        {
            var fresh = new RalneviaValidation();
            Assert.False(fresh.IsValidated);
            // Times are stored as DateTime ticks; GetStartTime and GetEndTime format them to the
            // minute, year first, with a zero-padded 24-hour hour.
            fresh.LocalMID.PermissionStartTime = new DateTime(2024, 3, 5, 17, 45, 0).Ticks;
            fresh.LocalMID.PermissionEndTime = new DateTime(2024, 3, 6, 9, 5, 0).Ticks;
            Assert.Equal("2024-03-05 17:45", fresh.LocalMID.GetStartTime());
            Assert.Equal("2024-03-06 09:05", fresh.LocalMID.GetEndTime());

            var ended = new RalneviaValidation();
            // A window wholly in the past, and below one wholly in the future, both fail
            // TryValidatedTime and leave IsValidated false.
            ended.LocalMID.PermissionStartTime = DateTime.Now.AddDays(-2).Ticks;
            ended.LocalMID.PermissionEndTime = DateTime.Now.AddDays(-1).Ticks;
            Assert.False(ended.LocalMID.TryValidatedTime());
            Assert.False(ended.IsValidated);

            var notYet = new RalneviaValidation();
            notYet.LocalMID.PermissionStartTime = DateTime.Now.AddDays(1).Ticks;
            notYet.LocalMID.PermissionEndTime = DateTime.Now.AddDays(2).Ticks;
            Assert.False(notYet.LocalMID.TryValidatedTime());
            Assert.False(notYet.IsValidated);
        }

        [Fact]
        public void ObjectsAreFilteredOnlyWhenAValidationInstanceFails()
        {
            // Instance is static and shared by every test, so it is saved here and restored in
            // finally.
            var old = RalneviaValidation.Instance;
            try
            {
                // With no instance nothing is filtered; a fresh, unvalidated instance makes
                // objects count as filtered.
                RalneviaValidation.Instance = null;
                Assert.False(MachineFilterProbe.Filtered());
                RalneviaValidation.Instance = new RalneviaValidation();
                Assert.True(MachineFilterProbe.Filtered());
            }
            finally { RalneviaValidation.Instance = old; }
        }

        [Fact]
        public void RecognitionLevelsJudgeTheLocalAddress()
        {
            // The address lookup must succeed, and the local address must be absent from the
            // lists, so both list checks below are false.
            Assert.True(IPHelper.GetLocalHostIpv4(out var local));
            // The lists name only 192.168 addresses, none of them this machine's.
            Assert.DoesNotContain(local.ToString(), new[] { "192.168.0.63", "192.168.0.82", "192.168.31.161", "192.168.0.50", "192.168.0.33" });

            Assert.False(Recognition.IsThisHostInBlackList());
            Assert.False(Recognition.IsThisHostInWhiteList());
            // Low and High both pass for a host in neither list, while the parameterless overload
            // and a level cast from 0 both fail.
            Assert.True(Recognition.IsThisHostPassFilteringRule(Recognition.Sensitivitylevel.Low));
            Assert.True(Recognition.IsThisHostPassFilteringRule(Recognition.Sensitivitylevel.High));
            Assert.False(Recognition.IsThisHostPassFilteringRule());
            Assert.False(Recognition.IsThisHostPassFilteringRule((Recognition.Sensitivitylevel)0));
        }
    }
}
