/*
 * Checks push notification handling: received notifications are queued in NotificationsUtils and
 * reported as displayed when the root page appears with the network on, and opened ones are
 * reported as clicked and lead to their request's detail. The push and open commands act as if a
 * notification arrived or was tapped, and a payload without a valid guid is ignored. The last test
 * calls the report API directly against canned servers to check its input rules and its handling
 * of a 503.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Com.OneSignal;
using Xunit;
using Zalmezo.Mobile.Helper;
using Zalmezo.Mobile.Notification;
using Zalmezo.WebApi;

namespace Zalmezo.Mobile.Tests
{
    /// <summary>
    /// Push notifications received and opened: recorded, reported, and leading to their request.
    /// </summary>
    public class NotificationTests
    {
        [Fact]
        public void AReceivedNotificationIsReportedWhenTheRootPageAppearsAgain()
        {
            Guid id = Guid.NewGuid();
            using (Phone.Phone phone = Setup.SignIn("mario", "mario123", out _))
            {
                phone.Do("push " + id);
                // A payload that is not a guid is dropped, so only the first is queued.
                phone.Do("push not-a-guid");
                Assert.Equal(id, NotificationsUtils.ListNotificationsReceived.Single().id);
                // The network stays off, so the next start cannot report.
                phone.Do("network off");
            }
            // A start without network keeps the notification queued and reports nothing.
            Setup.Start(out _, reset: false).Dispose();
            Assert.Single(NotificationsUtils.ListNotificationsReceived);
            Assert.Empty(Setup.Store.NotificationEvents);
            Connectivity(true);
            using (Phone.Phone phone = Setup.Start(out _, reset: false))
            {
                NotificationEvent reported = Setup.Store.NotificationEvents.Single();
                // The report carries the notification id, this device's id as userId and the
                // displayed kind, and the queue is emptied afterwards.
                Assert.Equal((id, OneSignal.Current.DeviceId, ZalmezoConsts.ZalmezoControllerMethodSetNotificationsDisplayed), (reported.id, reported.userId, reported.Kind));
                Assert.Empty(NotificationsUtils.ListNotificationsReceived);
            }
        }

        /// <summary>
        /// Passing true turns airplane mode off, giving the next start its connection back.
        /// </summary>
        private static void Connectivity(bool on) => Xamarin.Essentials.Connectivity.AirplaneMode = !on;

        [Fact]
        public void AnOpenedNotificationOpensItsRequestAndIsReported()
        {
            using Phone.Phone phone = Setup.SignIn("mario", "mario123", out _);
            Guid id = Guid.NewGuid();
            // The payload carries the workflow constant and request 3, so the app opens that
            // request's detail, reports a click and empties the opened list.
            string screen = phone.Do($"open {id} {ZalmezoConsts.ZalmezoAuthorizationsWorkflow} a0000000-0000-4000-8000-000000000003");
            Assert.Contains("== ApprovazioneRevisioni ==", screen);
            Assert.Contains("Codice Cliente: [CL-4403]", screen);
            NotificationEvent reported = Setup.Store.NotificationEvents.Single();
            Assert.Equal((id, ZalmezoConsts.ZalmezoControllerMethodSetNotificationsClicked), (reported.id, reported.Kind));
            Assert.Empty(NotificationsUtils.ListNotificationsOpened);
            // Going back lands on the pending list with its rows.
            screen = phone.Do("back");
            Assert.Contains("== Autorizzazioni ==", screen);
            Assert.Contains("Giulia Verdi", screen);
        }

        [Fact]
        public void AnOpenedNotificationWithoutItsRequestIsOnlyRecorded()
        {
            using Phone.Phone phone = Setup.SignIn("mario", "mario123", out _);
            Guid id = Guid.NewGuid();
            // Without a workflow and a request the app stays on the pending list and only records
            // the opened notification; the non-guid payload is not recorded.
            Assert.Contains("== Autorizzazioni ==", phone.Do($"open {id}"));
            phone.Do("open not-a-guid");
            Assert.Equal(id, NotificationsUtils.ListNotificationsOpened.Single().id);
            Assert.Null(NotificationsUtils.GetNotificationPreferences());
        }

        [Fact]
        public async Task ReportsNeedADeviceAndNotificationsAndCarryTheDevice()
        {
            ZalmezoNotificationApi api = new ZalmezoNotificationApi();
            var (server, url) = await Setup.Canned(200, "");
            List<ZalmezoNotification> notifications = new List<ZalmezoNotification> { new ZalmezoNotification { id = Guid.NewGuid(), userId = Guid.NewGuid() } };
            // With no device guid the report is refused as BadRequest; with a device but an empty
            // list it is refused too.
            ZalmezoCallParameters.GetInstance().DeviceGuid = null;
            Assert.Equal(HttpStatusCode.BadRequest, (await api.ZalmezoSetNotificationsDisplayed(new ZalmezoNotificationInputData { baseUrl = url, notifications = notifications })).statusCode);
            Guid device = Guid.NewGuid();
            ZalmezoCallParameters.GetInstance().DeviceGuid = device;
            Assert.Equal(HttpStatusCode.BadRequest, (await api.ZalmezoSetNotificationsClicked(new ZalmezoNotificationInputData { baseUrl = url, notifications = new List<ZalmezoNotification>() })).statusCode);
            Assert.Equal(HttpStatusCode.OK, (await api.ZalmezoSetNotificationsClicked(new ZalmezoNotificationInputData { baseUrl = url, notifications = notifications })).statusCode);
            // A successful report sets each notification's userId to the device guid.
            Assert.Equal(device, notifications[0].userId);
            await server.StopAsync();
            (server, url) = await Setup.Canned(503, "");
            Assert.Equal(HttpStatusCode.InternalServerError, (await api.ZalmezoSetNotificationsDisplayed(new ZalmezoNotificationInputData { baseUrl = url, notifications = notifications })).statusCode);
            await server.StopAsync();
        }
    }
}
