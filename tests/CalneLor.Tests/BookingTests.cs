using System;
using System.Linq;
using Xunit;

namespace CalneLor.Tests
{
    [Collection("phone")]
    public class BookingTests
    {
        readonly Service service;
        public BookingTests(Service service) { this.service = service; }

        [Fact]
        public void ABookingWithPeopleSmokingAndNotesReachesTheServiceAfterBothNoticesThenHome()
        {
            using var phone = service.SignedIn(out var clientId);
            phone.Do("menu");
            phone.Do("tap Book a Table");
            Assert.Contains("{Abdoun Branch | Sweifieh Branch}", phone.Do("pick Select Branch=Sweifieh Branch"));
            var screen = phone.Do("pick Select Branch=Abdoun Branch");
            Assert.Contains("\"Abdoun Branch\"", screen);
            Assert.Contains("\"10:00 AM To 11:00 PM\"", screen);
            Assert.Matches("\"1\"\\s+\\d+\\s+\"People\"", phone.Do("tap ic_minus.png"));
            phone.Do("tap ic_plus.png");
            phone.Do("tap ic_plus.png");
            Assert.Matches("\"2\"\\s+\\d+\\s+\"People\"", phone.Do("tap ic_minus.png"));
            phone.Do("pick time=20:00");
            phone.Do("check Smoking Area");
            phone.Do("type Notes ...=Window table");
            phone.Do("tap Book");
            phone.WaitFor("ALERT Cedar Grill House: Kindly note that bookin will be canceled after half an hour in case of delay [OK]");
            phone.Do("answer OK");
            phone.WaitFor("ALERT Cedar Grill House: Operation Complete [OK]");
            phone.Do("answer OK");
            phone.WaitFor("Hello Rana");
            var booking = ServiceState.Of(s => s.Bookings.Single(b => b.ClientID == clientId));
            Assert.Equal((1, 2, true, "Window table", DateTime.Today.AddHours(20)),
                (booking.BranchID, booking.SeatCount, booking.IsSmoking, booking.TransUserName, booking.BookingDate));
        }

        [Fact]
        public void BookingNeedsABranchAndATimeFromOpeningToHalfAnHourBeforeClosing()
        {
            using var phone = service.SignedIn(out _);
            phone.Do("menu");
            phone.Do("tap Book a Table");
            Assert.Contains("ALERT Cedar Grill House: Select Branch [OK]", phone.Do("tap Book"));
            phone.Do("answer OK");
            phone.Do("pick Select Branch=Abdoun Branch");
            foreach (var refused in new[] { "09:59", "22:30" })
            {
                phone.Do("pick time=" + refused);
                Assert.Contains("ALERT Cedar Grill House: Enter Valid date and time [OK]", phone.Do("tap Book"));
                phone.Do("answer OK");
            }
            phone.Do("pick time=22:29");
            Assert.Contains("ALERT Cedar Grill House: Kindly note", phone.Do("tap Book"));
        }
    }
}
