/*
 * Sends feedback from the menu's Feedback page and checks the complaint that reaches ServiceState,
 * or that none is stored when the form is refused. OpenFeedback opens the page, waits for its form
 * and returns the same phone, so it can wrap SignedIn inside a using. A photo is supplied only
 * through CALNELOR_PHOTO, which is cleared in finally.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace CalneLor.Tests
{
    [Collection("phone")]
    public class FeedbackTests
    {
        readonly Service service;
        public FeedbackTests(Service service) { this.service = service; }

        static PhoneHost OpenFeedback(PhoneHost phone)
        {
            phone.Do("menu");
            phone.Do("tap Feedback");
            phone.WaitFor("Feedback title *");
            return phone;
        }

        [Fact]
        public void FeedbackWithAPhotoFromCameraOrGalleryIsSentThenThanksAndHome()
        {
            using var phone = OpenFeedback(service.SignedIn(out var clientId));
            Assert.Contains("ACTION SHEET Choose Method: [Camera] [Gallary] [Cancel]", phone.Do("tap ic_camera"));
            // With no CALNELOR_PHOTO set, choosing Camera reports that there is no camera.
            Assert.Contains("ALERT No Camera: :( No camera avaialble. [OK]", phone.Do("answer Camera"));
            phone.Do("answer OK");
            var photo = Path.Combine(phone.Storage, "photo.png");
            File.WriteAllBytes(photo, new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            Environment.SetEnvironmentVariable("CALNELOR_PHOTO", photo);
            try
            {
                // Once the variable points at the written file, Gallary and Camera both take it
                // without an alert.
                foreach (var method in new[] { "Gallary", "Camera" })
                {
                    phone.Do("tap ic_camera");
                    Assert.DoesNotContain("ALERT", phone.Do("answer " + method));
                }
            }
            finally { Environment.SetEnvironmentVariable("CALNELOR_PHOTO", null); }
            phone.Do("type Title=Cold fries");
            phone.Do("type Description=The fries came cold.");
            Assert.Contains("ALERT : Thank you for your feedback [OK]", phone.Do("tap Save"));
            phone.Do("answer OK");
            phone.WaitFor("Hello Rana");
            var complaint = ServiceState.Of(s => s.Complaints.Single(c => c.ClientID == clientId));
            // The stored Image is compared with a fixed text form of the eight bytes written.
            Assert.Equal(("Cold fries", "The fries came cold.", "iVBORw0KGgo="), (complaint.ComplaintTitle, complaint.ComplaintDesc, complaint.Image));
        }

        [Fact]
        public void FeedbackNeedsATitleThenADescription()
        {
            using var phone = OpenFeedback(service.SignedIn(out var clientId));
            Assert.Contains("ALERT : Enter title [OK]", phone.Do("tap Save"));
            phone.Do("answer OK");
            phone.Do("type Description=The fries came cold.");
            // Title is checked before description, so a description alone still draws the title
            // alert; a description of one space then counts as empty.
            Assert.Contains("ALERT : Enter title [OK]", phone.Do("tap Save"));
            phone.Do("answer OK");
            phone.Do("type Title=Cold fries");
            phone.Do("type Description= ");
            Assert.Contains("ALERT : Enter Description [OK]", phone.Do("tap Save"));
            phone.Do("answer OK");
            // No complaint is stored after any of the refusals.
            Assert.Empty(ServiceState.Of(s => s.Complaints.Where(c => c.ClientID == clientId).ToList()));
        }
    }
}
