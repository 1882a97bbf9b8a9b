/*
 * Feeds LicenseManager one key for each refusal outcome. ValidateKey must report that outcome,
 * TryActivate must refuse the key with a message no other key gets, and nothing may be licensed
 * afterwards.
 */
using System;
using System.Collections.Generic;
using App.Sorting;
using Xunit;

namespace CYSAREX.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void Every_key_tried_is_refused_with_its_own_outcome_and_nothing_is_licensed()
        {
            using (new MachineFolders())
            {
                string code = LicenseManager.GetMachineCode();
                Assert.Matches("^HWE241-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}$", code);
                Assert.Equal(code, LicenseManager.GetMachineCode());
                var signature = new byte[256];
                // The fixed seed gives the same 256 random bytes on every run.
                new Random(7).NextBytes(signature);
                string forged = Convert.ToBase64String(signature);
                // These groups always differ from the machine code's own: a code ending in -0000
                // gets 1111 groups, and any other code gets 0000 groups.
                string otherMachine = code.EndsWith("-0000") ? "1111-1111-1111" : "0000-0000-0000";
                var tries = new[]
                {
                    ("  ", KeyValidationResult.EmptyKey),
                    ("MITAVAN-PRO-" + code, KeyValidationResult.InvalidFormat),
                    ("MITAVAN-PRO-" + otherMachine + "-" + forged, KeyValidationResult.HardwareMismatch),
                    ("MITAVAN-PRO-" + code.Substring(7) + "-" + forged, KeyValidationResult.InvalidSignature),
                };
                var messages = new HashSet<string>();
                foreach (var (key, outcome) in tries)
                {
                    Assert.Equal(outcome, LicenseManager.ValidateKey(key));
                    Assert.False(LicenseManager.TryActivate(key, out string message));
                    messages.Add(message);
                }
                Assert.Equal(tries.Length, messages.Count);
                Assert.False(LicenseManager.IsLicensed());
            }
        }
    }
}
