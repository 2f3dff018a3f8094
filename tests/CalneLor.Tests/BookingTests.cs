/*
 * Drives the Book a Table page through a PhoneHost and checks that a booking either reaches the
 * service state or is refused with an alert. The first test fills every field, confirms both
 * notices and reads the stored booking back through ServiceState. The second test walks the branch
 * and time rules, dismissing each alert before trying again.
 */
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
            Assert.Contains("{Abdoun Branch | Sweifieh Branch}", phone.Do("pick Select Branch=Abdoun Branch"));
            var screen = phone.Do("pick Select Branch=Sweifieh Branch");
            Assert.Contains("\"Sweifieh Branch\"", screen);
            Assert.Contains("\"06:00 PM To 02:00 AM\"", screen);
            // Minus at one person leaves one; two pluses and a minus then leave two, the seat
            // count stored later.
            Assert.Matches("\"1\"\\s+\\d+\\s+\"People\"", phone.Do("tap ic_minus.png"));
            phone.Do("tap ic_plus.png");
            phone.Do("tap ic_plus.png");
            Assert.Matches("\"2\"\\s+\\d+\\s+\"People\"", phone.Do("tap ic_minus.png"));
            // Sweifieh's hours run past midnight, so tomorrow at 01:00 is accepted and stored as
            // tomorrow plus one hour.
            phone.Do("pick date=" + DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"));
            phone.Do("pick time=01:00");
            phone.Do("check Smoking Area");
            phone.Do("type Notes ...=Window table");
            phone.Do("tap Book");
            phone.WaitFor("ALERT Cedar Grill House: Kindly note that bookin will be canceled after half an hour in case of delay [OK]");
            phone.Do("answer OK");
            phone.WaitFor("ALERT Cedar Grill House: Operation Complete [OK]");
            phone.Do("answer OK");
            phone.WaitFor("Hello Rana");
            // The tuple expects branch 2 (Sweifieh), two seats, smoking, the note held in
            // TransUserName, and the picked date and time.
            var booking = ServiceState.Of(s => s.Bookings.Single(b => b.ClientID == clientId));
            Assert.Equal((2, 2, true, "Window table", DateTime.Today.AddDays(1).AddHours(1)),
                (booking.BranchID, booking.SeatCount, booking.IsSmoking, booking.TransUserName, booking.BookingDate));
        }

        [Fact]
        public void BookingNeedsABranchAndATimeFromOpeningToHalfAnHourBeforeClosingNotInThePast()
        {
            using var phone = service.SignedIn(out _);
            phone.Do("menu");
            phone.Do("tap Book a Table");
            Assert.Contains("ALERT Cedar Grill House: Select Branch [OK]", phone.Do("tap Book"));
            phone.Do("answer OK");
            phone.Do("pick Select Branch=Abdoun Branch");
            string Day(int days) => DateTime.Today.AddDays(days).ToString("yyyy-MM-dd");
            // Each pair is refused: 09:59 is before opening, 22:30 is within half an hour of
            // closing, and yesterday is in the past.
            foreach (var (day, refused) in new[] { (Day(1), "09:59"), (Day(1), "22:30"), (Day(-1), "20:00") })
            {
                phone.Do("pick date=" + day);
                phone.Do("pick time=" + refused);
                Assert.Contains("ALERT Cedar Grill House: Enter Valid date and time [OK]", phone.Do("tap Book"));
                phone.Do("answer OK");
            }
            phone.Do("pick date=" + Day(1));
            // 22:29 is accepted, so it is the last minute before the half-hour cutoff that refused
            // 22:30.
            phone.Do("pick time=22:29");
            Assert.Contains("ALERT Cedar Grill House: Kindly note", phone.Do("tap Book"));
        }
    }
}
