/*
 * Drives the sign-up page of the phone client with text commands, then checks the screen text, the
 * client record the service holds and the phone's local storage. Each test signs in with a fresh
 * mobile number to reach sign-up, and the "phone" collection injects the shared Service.
 */
using System;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CalneLor.Tests
{
    [Collection("phone")]
    public class SignUpTests
    {
        readonly Service service;
        public SignUpTests(Service service) { this.service = service; }

        /// <summary>
        /// Returns a host already showing the sign-up form; the caller owns it and disposes it with
        /// using.
        /// </summary>
        PhoneHost OpenSignUp(out string mobile)
        {
            mobile = Service.NewMobile();
            var phone = new PhoneHost();
            SignInTests.SignIn(phone, service, mobile);
            phone.WaitFor("[Sign up]");
            return phone;
        }

        [Fact]
        public void ANewNumberSignsUpAndTheClientIsStoredAndHomeShown()
        {
            using var phone = OpenSignUp(out var mobile);
            phone.Do("type Eg 'xxxxxx'=Rana");
            phone.Do("type xx@yourdomain.com=rana@example.com");
            phone.Do("pick Year=2000");
            phone.Do("pick Month=February");
            // 29 February 2000 exists only because 2000 is a leap year, so this also checks that
            // the date reaches the service unchanged.
            phone.Do("pick Day=29");
            phone.Do("tap Sign up");
            phone.WaitFor("Hello Rana");
            var client = service.Get<JObject>($"Get_Client_Info/{mobile}/0");
            Assert.Equal("rana@example.com", (string)client["Mail"]);
            Assert.Equal(new DateTime(2000, 2, 29), ((DateTime)client["BirthDate"]).Date);
            // The ClientID the service assigned must equal the one inside the ClientInfo JSON the
            // phone stored.
            Assert.Equal((long)client["ClientID"], (long)JObject.Parse(SignInTests.Stored(phone, "ClientInfo"))["ClientID"]);
        }

        [Fact]
        public void SignUpChecksNameThenEmailThenItsFormThenBirthDate()
        {
            using var phone = OpenSignUp(out _);
            // Taps Sign up, expects the named alert, then dismisses it so the next tap starts
            // again from the form.
            void Refused(string message)
            {
                Assert.Contains($"ALERT Example Eatery: {message} [OK]", phone.Do("tap Sign up"));
                phone.Do("answer OK");
            }
            Refused("Enter Your Name");
            phone.Do("type Eg 'xxxxxx'=Rana");
            Refused("Enter Email Address");
            phone.Do("type xx@yourdomain.com=rana@example");
            Refused("Enter Valid Email");
            phone.Do("type xx@yourdomain.com=rana@example.com");
            Refused("Select Date of Birth");
            phone.Do("pick Year=2000");
            phone.Do("pick Month=March");
            // A year and a month with no day still count as no date of birth.
            Refused("Select Date of Birth");
            Assert.Contains("[Sign up]", phone.Screen);
        }

        [Fact]
        public void TheDayListFollowsTheMonthAndTheLeapYear()
        {
            using var phone = OpenSignUp(out _);
            Assert.Contains("picker Day: (none) {}", phone.Do("pick Month=February"));
            Assert.Contains("| 29 (29)}", phone.Do("pick Year=2000"));
            Assert.Contains("| 28 (28)}", phone.Do("pick Year=2001"));
            Assert.Contains("| 31 (31)}", phone.Do("pick Month=March"));
            phone.Do("pick Day=31");
            // Day 31 does not exist in April, so the pick is cleared and the list stops at 30.
            Assert.Contains("picker Day: (none) {1 | 2 | 3 | 4 | ... | 30 (30)}", phone.Do("pick Month=April"));
        }
    }
}
