using System.Collections.Generic;
using Selrolor.Belvinia.Logging;
using Selrolor.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TeamScene;

// The engine stand-in is one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Selrolor.Tests
{
    public class FoundationTests
    {
        class RecordingHandler : ILogHandler
        {
            public readonly List<(LogType type, string text)> Lines = new List<(LogType, string)>();
            public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args) => Lines.Add((logType, string.Format(format, args)));
            public void LogException(System.Exception exception, UnityEngine.Object context) => Lines.Add((LogType.Exception, exception.Message));
        }

        [Fact]
        public void MultiChannelLoggerPrefixesChannelKeepsThresholdAndMutes()
        {
            var output = new RecordingHandler();
            var logger = new MultiChannelLogger(new UnityEngine.Logger(output)) { Severity = LogSeverity.Info };

            logger.Log("Net", LogSeverity.Debug, "below threshold");
            logger.Log("Net", LogSeverity.Warning, "slow {0}", 3);
            logger.Log("", LogSeverity.Error, "no channel");
            logger.MuteChannel("Net");
            logger.Log("Net", LogSeverity.Error, "muted");
            logger.UnmuteChannel("Net");
            logger.Log("Net", LogSeverity.Info, "back");

            Assert.Equal(new[] { (LogType.Warning, "[Net] slow 3"), (LogType.Error, "no channel"), (LogType.Log, "[Net] back") }, output.Lines);
        }

        [Fact]
        public void RangeCarouselStepsThroughItsRangeAndStopsAtItsEnds()
        {
            Engine.Reset();
            var root = new GameObject("Carousel");
            root.SetActive(false);
            var carousel = root.AddComponent<TwoButtonsRangeCarousel>();
            Button prev = new GameObject("Prev").AddComponent<Button>(), next = new GameObject("Next").AddComponent<Button>();
            Image prevImage = prev.gameObject.AddComponent<Image>(), nextImage = next.gameObject.AddComponent<Image>();
            var text = new GameObject("Text").AddComponent<TextMeshProUGUI>();
            Sprite active = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero), inactive = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
            foreach (var (field, value) in new (string, object)[] { ("previousElement", prev), ("nextElement", next), ("elementText", text),
                ("prevButtonImage", prevImage), ("nextButtonImage", nextImage), ("activeButton", active), ("unactiveButton", inactive) })
                Set(carousel, field, value);
            carousel.SetLimits(1, 3, 1);
            carousel.CurrentElement = 1;
            var seen = new List<int>();
            carousel.onElementChange = seen.Add;

            root.SetActive(true);
            Engine.Frame();
            for (int i = 0; i < 3; i++) next.onClick.Invoke();
            Assert.Equal("3", text.text);
            Assert.Same(inactive, nextImage.sprite);
            for (int i = 0; i < 3; i++) prev.onClick.Invoke();

            Assert.Equal(new[] { 1, 2, 3, 3, 2, 1, 1 }, seen);
            Assert.Same(inactive, prevImage.sprite);
            Assert.Same(active, nextImage.sprite);
        }
    }
}
