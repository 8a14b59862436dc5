/*
 * Tests the daily award track, the timed event cycle and timed offers by driving them through
 * saved values and frames. Each test first writes saved state through JEDataAccess, with dates set
 * relative to DateTime.UtcNow. It then builds the components and steps frames with PlayerLoop.
 * Finally it asserts on which relays fired, what was saved, which device notifications were
 * scheduled or cancelled, and the label text. Saved values must be written before the components
 * are made, because several assertions run right after creation, before any frame has run.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Assets.Scripts.System.Security;
using UnityEngine;
using Xunit;
using Offers = JEOfferManager.Offers;
using Weapons = GlobalStatistics.JEWeapon.Weapons;

namespace Game.Tests
{
    public class AwardJobsTests : SceneTest
    {
        const string Day = "v1aervrernrtday", AwardDate = "v1aervrernrtv1adrartrer6000";
        const string EventTag = "ervrernrt4000", EventDate = "ervrernrtdrartrer4000";

        /// <summary>
        /// xUnit makes a new instance for each test, so this runs before every test. Notifications
        /// recorded by an earlier test therefore can't leak into checks such as the exact Keys
        /// match in the event test.
        /// </summary>
        public AwardJobsTests()
        {
            LocalNotification.Scheduled.Clear();
            LocalNotification.Cancelled.Clear();
            NewRun();
        }

        /// <summary>The offer statics as a new run of the game starts them.</summary>
        static void NewRun()
        {
            // Replaces every non-public static field with a new instance of the field's own type.
            // Value-type fields become zero or false. A field whose type has no parameterless
            // constructor makes CreateInstance throw.
            foreach (FieldInfo f in typeof(JEOfferManager).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
                f.SetValue(null, Activator.CreateInstance(f.FieldType));
            // requestedOffers and manager are public, so the NonPublic-only field scan never
            // reaches them. They are reset here by hand.
            JEOfferManager.requestedOffers.Clear();
            JEWeaponMenuManager.manager = null;
        }

        /// <summary>
        /// A fresh OnTriggerInteraction; the tests read its triggered flag to see whether a step
        /// fired.
        /// </summary>
        static OnTriggerInteraction Relay()
        {
            return Make<OnTriggerInteraction>("relay");
        }

        /// <summary>Off and on again: OnEnable reads the saved event and time anew.</summary>
        static void Restart(JEEventSystem events)
        {
            events.enabled = false;
            events.enabled = true;
        }

        /// <summary>
        /// Builds a JEDailyAwards wired to fresh relays, a reminder with tag 6000 and a countdown
        /// label. first returns the two first-time award relays in track order: the tests expect
        /// Day 0 to fire first[0] and Day 1 to fire first[1].
        /// </summary>
        static JEDailyAwards DailyAwards(GameObject shown, out OnTriggerInteraction[] first, out UILabel label)
        {
            var reminder = Make<JEDeviceNotification>("reminder", n => { n.notificationTag.idx = 6000; n.messageText.text = "Your award is waiting"; });
            // given and first are one array. ToList copies its references, so the caller watches
            // the very relays wired into firstTimeCompletedAwards.
            var given = first = new[] { Relay(), Relay() };
            var done = new[] { Relay(), Relay() }.ToList();
            var (news, none, shownLabel) = (Relay(), Relay(), label = Make<UILabel>("next award"));
            return Make<JEDailyAwards>("daily", d =>
            {
                d.version = "v1";
                d.activeFlag = shown;
                d.notification = reminder;
                d.firstTimeCompletedAwards = given.ToList();
                d.completedAwards = done;
                d.newAward = news;
                d.noMoreAwards = none;
                d.timeUntilNextAward = new[] { shownLabel };
                d.timeUntilComplete = 0f;
            });
        }

        /// <summary>
        /// An offer setting with no required or disabled tags and its own start and end relays. The
        /// tests pass 0 together with an explicit request, and 100 where any chance should start
        /// the offer.
        /// </summary>
        static JEOfferManager.OfferFrequency Offer(Offers offer, float probability, int seconds = 60)
        {
            return new JEOfferManager.OfferFrequency { offer = offer, probability = probability, offerLengthSeconds = seconds, required = new JETag[0], disabled = new JETag[0], onStarted = Relay(), onEnded = Relay() };
        }

        [Fact]
        public void DailyAwardGivesTheDaysAwardSchedulesTheNextAndEnds()
        {
            // Day 0 with the last claim 25 hours ago: the award is expected during creation,
            // before any frame. It should fire newAward and first[0], raise Day to 1, and schedule
            // reminder 6000 one day out.
            JEDataAccess.SetInt(Day, 0);
            JEDataAccess.SetDateTime(AwardDate, DateTime.UtcNow.AddHours(-25));
            var awards = DailyAwards(new GameObject("award screen"), out var first, out var label);

            Assert.True(awards.newAward.triggered && first[0].triggered && !first[1].triggered);
            Assert.Equal(1, JEDataAccess.GetInt(Day, -1));
            var reminder = LocalNotification.Scheduled[6000];
            Assert.Equal(TimeSpan.FromDays(1), reminder.delay);
            Assert.Equal("Your award is waiting", reminder.message);
            PlayerLoop.Frame();
            // Once a frame has passed, the next day's wait is expected to show just under 24
            // hours.
            Assert.Equal("23:59:59", label.text);
            Assert.True(awards.completedAwards[0].triggered);

            // Backdating the claim again makes the second, last award due. Two frames are expected
            // to give first[1] and noMoreAwards, set Day to 2, show "No more awards" and disable
            // the component.
            JEDataAccess.SetDateTime(AwardDate, DateTime.UtcNow.AddHours(-25));
            PlayerLoop.Run(2);
            Assert.True(first[1].triggered && awards.noMoreAwards.triggered);
            Assert.Equal(2, JEDataAccess.GetInt(Day, -1));
            Assert.Equal("No more awards", label.text);
            Assert.False(awards.enabled);
        }

        /// <summary>
        /// Three days since the last claim with resetOnMoreThanADay set: the track should restart
        /// at first[0], not continue at Day 1's award. Day stays 1 because claiming the restarted
        /// day 0 moves the counter back to 1.
        /// </summary>
        [Fact]
        public void DailyAwardIsClaimedOnlyWhileShownAndAMissedDayRestartsTheTrack()
        {
            JEDataAccess.SetInt(Day, 1);
            JEDataAccess.SetDateTime(AwardDate, DateTime.UtcNow.AddDays(-3));
            var screen = new GameObject("award screen");
            screen.SetActive(false);
            var awards = DailyAwards(screen, out var first, out _);
            // Set after creation but before the first frame, since the reset is expected to apply
            // when the award is claimed.
            awards.resetOnMoreThanADay = true;
            PlayerLoop.Frame();
            Assert.True(awards.newAward.triggered);
            // The screen (activeFlag) is inactive, so newAward fires but nothing is claimed and
            // Day is unchanged.
            Assert.False(first[0].triggered || first[1].triggered);
            Assert.Equal(1, JEDataAccess.GetInt(Day, -1));

            screen.SetActive(true);
            PlayerLoop.Frame();
            Assert.True(first[0].triggered);
            Assert.False(first[1].triggered);
            Assert.Equal(1, JEDataAccess.GetInt(Day, -1));
        }

        /// <summary>
        /// Two one-minute events whose reminders carry tags 5001 and 5002, under event system tag
        /// 4000. The tests expect EventTag to hold the current event's tag index and EventDate its
        /// due time.
        /// </summary>
        static JEEventSystem Events(bool firstOnlyOnce, bool autoComplete, out UILabel label)
        {
            var one = Make<JEDeviceNotification>("first reminder", n => n.notificationTag.idx = 5001);
            var two = Make<JEDeviceNotification>("second reminder", n => n.notificationTag.idx = 5002);
            var (waiting, active, completed, left) = (Relay(), Relay(), Relay(), label = Make<UILabel>("left"));
            return Make<JEEventSystem>("events", e =>
            {
                e.eventSystemTag = new JETag.JETagSimple { idx = 4000 };
                e.minutes = 1;
                e.autoCompleteEventWhenFinished = autoComplete;
                e.events.Add(new JEEventSystem.EventTag { tag = new JETag.JETagSimple(), deviceNotification = one, onlyOnce = firstOnlyOnce });
                e.events.Add(new JEEventSystem.EventTag { tag = new JETag.JETagSimple(), deviceNotification = two });
                e.timeLeft = new[] { left };
                (e.onWaiting, e.onActive, e.onCompleted) = (waiting, active, completed);
            });
        }

        [Fact]
        public void EventWaitsIsRaisedWhenDueAndOnCompletionStoresTheNext()
        {
            var events = Events(false, false, out var label);
            // On creation the first event is current and due about a minute ahead. Its reminder is
            // expected at 65 seconds, and the other event's reminder cancelled.
            Assert.Equal(5001, JEDataAccess.GetInt(EventTag, -1));
            Assert.InRange((JEDataAccess.GetDateTime(EventDate, DateTime.MinValue) - DateTime.UtcNow).TotalSeconds, 58, 60);
            Assert.Equal(TimeSpan.FromSeconds(65), LocalNotification.Scheduled[5001].delay);
            Assert.Contains(5002, LocalNotification.Cancelled);
            PlayerLoop.Frame();
            Assert.Equal("0:00:59", label.text);
            Assert.True(events.onWaiting.triggered && !events.onActive.triggered);

            JEDataAccess.SetDateTime(EventDate, DateTime.UtcNow.AddSeconds(-1));
            // With the due time backdated, a restart should raise the event: the
            // tagNotification5001 flag is set and onActive fires, but nothing completes until tag
            // 5001 is set.
            Restart(events);
            Assert.True(JEDataAccess.GetBool("tagNotification5001", false) && events.onActive.triggered);
            Assert.False(events.onCompleted.triggered);

            new JETag.JETagSimple { idx = 5001 }.Set(true);
            PlayerLoop.Frame();
            Assert.True(events.onCompleted.triggered);
            // After completion the repeatable event's tag and flag are expected cleared. The next
            // event, 5002, gets a fresh minute, and the exact Keys match shows the 5001 reminder
            // is gone.
            Assert.False(new JETag.JETagSimple { idx = 5001 }.IsSet || JEDataAccess.GetBool("tagNotification5001", true));
            Assert.Equal(5002, JEDataAccess.GetInt(EventTag, -1));
            Assert.InRange((JEDataAccess.GetDateTime(EventDate, DateTime.MinValue) - DateTime.UtcNow).TotalSeconds, 58, 60);
            Assert.Equal(new[] { 5002 }, LocalNotification.Scheduled.Keys);
        }

        [Fact]
        public void DueEventCompletesItselfWhenAskedAndAnOnlyOnceEventIsNotRepeated()
        {
            var events = Events(true, true, out _);
            // autoComplete is on and event 5001 is only-once. Round 0: 5001 comes due, completes
            // itself, and 5002 follows. Round 1: 5002 completes, and the cycle skips the finished
            // 5001, so 5002 stays current.
            for (int round = 0; round < 2; round++)
            {
                JEDataAccess.SetDateTime(EventDate, DateTime.UtcNow.AddSeconds(-1));
                Restart(events);
                PlayerLoop.Frame();
                Assert.Equal(5002, JEDataAccess.GetInt(EventTag, -1));
            }
            // The only-once event's tag stays set as its record of being done, while the
            // repeatable one's tag is cleared.
            Assert.True(new JETag.JETagSimple { idx = 5001 }.IsSet);
            Assert.False(new JETag.JETagSimple { idx = 5002 }.IsSet);
        }

        [Fact]
        public void RepeatableEventComesRoundAgainPastDoneOnlyOnceEventsAndWaits()
        {
            // Tag 5002 is preset and 5002 is marked only-once after creation. Completing 5001
            // should therefore skip 5002 and bring 5001 round again with a new minute.
            new JETag.JETagSimple { idx = 5002 }.Set(true);
            var events = Events(false, true, out _);
            events.events[1].onlyOnce = true;
            JEDataAccess.SetDateTime(EventDate, DateTime.UtcNow.AddSeconds(-1));
            Restart(events);
            PlayerLoop.Frame();

            Assert.True(events.onCompleted.triggered);
            Assert.Equal(5001, JEDataAccess.GetInt(EventTag, -1));
            Assert.InRange((JEDataAccess.GetDateTime(EventDate, DateTime.MinValue) - DateTime.UtcNow).TotalSeconds, 58, 60);
        }

        [Fact]
        public void TimedOfferStartsShowsItsCountdownAndPricesEndsAndOnlyOneRuns()
        {
            // A factor of 0.5 is expected to halve a price while CoinOffer1 runs (250 to 125) and
            // to leave it at 250 once the offer ends.
            var prices = new[] { new JEOfferManager.CoinOffer { offer = Offers.CoinOffer1, factor = 0.5f } };
            Make<JEWeaponMenuManager>("weapon menu");
            Make<JEOfferRequest>("request", r => r.offer = Offers.CoinOffer1);
            // Probability 0 with a JEOfferRequest: the request alone must start this one-second
            // offer, and the request queue is expected empty afterwards.
            var coins = Offer(Offers.CoinOffer1, 0f, 1);
            var (active, inactive, label) = (Relay(), Relay(), Make<UILabel>("time left"));
            Make<JEOfferManager>("offers", m => m.offerSettings = new[] { coins });
            Make<JEOfferObject>("coin offer", o => (o.offerTrigger, o.offerActive, o.offerInactive, o.offerTimeLeft) = (Offers.CoinOffer1, active, inactive, label));
            PlayerLoop.Frame();

            Assert.True(coins.onStarted.triggered && active.triggered && !inactive.triggered);
            Assert.Equal(0, JEOfferManager.requestedOffers.size);
            Assert.Equal(1, JEDataAccess.GetInt("activeOffer", 0));
            // offerTime is parsed in the current culture and is expected within one second of now,
            // the offer being one second long.
            Assert.InRange((DateTime.Parse(JEDataAccess.GetString("offerTime"), CultureInfo.CurrentCulture) - DateTime.UtcNow).TotalSeconds, -1, 1);
            Assert.Equal("0:00:01", label.text);
            Assert.Equal(125, JEOfferManager.GetNewPriceRounded(prices, 250));

            // The offer's end is saved as a wall-clock time, so only real waiting passes it.
            // Simulated frames would not. The 2.2 seconds clear the one-second length with margin.
            Thread.Sleep(2200);
            PlayerLoop.Frame();
            Assert.True(coins.onEnded.triggered && inactive.triggered);
            Assert.Equal(Offers.None, JEOfferManager.GetActiveOffer());
            Assert.Equal(250, JEOfferManager.GetNewPriceRounded(prices, 250));

            // The next scene of the same run waits daysBetweenAnyOffer, as after a restart.
            var again = Offer(Offers.HeroOffer1, 100f);
            // A new manager in the same run keeps the offer statics, so even probability 100 is
            // expected not to start.
            Make<JEOfferManager>("offers", m => m.offerSettings = new[] { again });
            PlayerLoop.Frame();
            Assert.False(again.onStarted.triggered);
            Assert.Equal(Offers.None, JEOfferManager.GetActiveOffer());
        }

        [Fact]
        public void OfferStartsOnlyWhileItsTagsAndUnboughtWeaponsAllowAndAClockSetBackEndsIt()
        {
            // Tag 7001 is never set, so the coin offer, despite probability 100, is expected not
            // to start.
            var needed = Make<JETag>("needed", t => t.simple.idx = 7001);
            var coins = Offer(Offers.CoinOffer1, 100f);
            coins.required = new[] { needed };
            var hero = new JEOfferManager.WeaponOffer { offer = Offers.HeroOffer1, probability = 0f, weaponNotPurchased = new[] { Weapons.Rifle }, onStarted = Relay(), onEnded = Relay() };
            // weaponBought0 is saved as bought, and the requested hero offer lists only Rifle. The
            // test expects the request to stay queued and no offer to start.
            JEDataAccess.SetBool("weaponBought0", true);
            JEOfferManager.requestedOffers.Add(Offers.HeroOffer1);
            Make<JEOfferManager>("offers", m => (m.offerSettings, m.weaponOffers) = (new[] { coins }, new[] { hero }));
            PlayerLoop.Frame();
            Assert.Equal(Offers.None, JEOfferManager.GetActiveOffer());
            Assert.True(JEOfferManager.requestedOffers.Contains(Offers.HeroOffer1));

            // With a second, unbought weapon listed, the queued request is expected to start the
            // hero offer and empty the queue.
            hero.weaponNotPurchased = new[] { Weapons.Rifle, Weapons.Shotgun };
            Make<JEOfferManager>("offers", m => m.weaponOffers = new[] { hero });
            PlayerLoop.Frame();
            Assert.Equal(Offers.HeroOffer1, JEOfferManager.GetActiveOffer());
            Assert.Equal(0, JEOfferManager.requestedOffers.size);

            // Marking weaponBought2 bought is expected to end the running hero offer at the next
            // frame, with activeOffer saved as 0.
            JEDataAccess.SetBool("weaponBought2", true);
            PlayerLoop.Frame();
            Assert.True(hero.onEnded.triggered);
            Assert.Equal(0, JEDataAccess.GetInt("activeOffer", -1));

            // A stored end further ahead than the offer's length means the clock was set back.
            JEDataAccess.SetString("offerTime", DateTime.UtcNow.AddHours(1).ToString());
            JEDataAccess.SetInt("activeOffer", (int)Offers.CoinOffer1);
            // NewRun resets the statics, so GetActiveOffer must judge from the saved values alone.
            // It is expected to report no offer.
            NewRun();
            Assert.Equal(Offers.None, JEOfferManager.GetActiveOffer());
        }
    }
}
