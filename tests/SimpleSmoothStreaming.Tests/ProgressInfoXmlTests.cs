/*
 * Checks how ProgressInfoXml.ParseInfo turns a StatusInfo element into a ProgressInfo's status,
 * progress and memo, including the defaults and how bad input becomes ERROR. The assembly
 * attribute turns off parallel test runs, so the CurrentCulture swaps here cannot affect other
 * tests running at the same time.
 */
using SimpleSmoothStreaming;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SimpleSmoothStreaming.Tests
{
    /// <summary>The progress XML parse.</summary>
    public class ProgressInfoXmlTests
    {
        /// <summary>
        /// Wraps the given children in root and StatusInfo, so each test supplies only the parts
        /// under test.
        /// </summary>
        static ProgressInfo Parse(string statusInfo)
        {
            return new ProgressInfoXml().ParseInfo("<root><StatusInfo>" + statusInfo + "</StatusInfo></root>");
        }

        [Fact]
        public void FullStatusIsRead()
        {
            ProgressInfo info = Parse("<Status>RUNNING</Status><Progress>42.5</Progress><Memo>half</Memo>");

            // The status text maps to the CONVERT_STATE member of the same name.
            Assert.Equal(TypeEnum.CONVERT_STATE.RUNNING, info.Status);
            Assert.Equal(42.5, info.Progress);
            Assert.Equal("half", info.Memo);
        }

        [Fact]
        public void ProgressWithAPointIsReadTheSameUnderACommaCulture()
        {
            // de-DE uses a comma for decimals, so 42.5 only comes back as 42.5 if parsing ignores
            // the current culture.
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.Equal(42.5, Parse("<Status>RUNNING</Status><Progress>42.5</Progress>").Progress);
            }
            finally
            {
                // The previous culture is restored even when the assertion fails.
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void MissingPartsKeepReadyZeroAndNoMemo()
        {
            // With no children at all, the defaults are READY, 0 and a null memo.
            ProgressInfo info = Parse("");

            Assert.Equal(TypeEnum.CONVERT_STATE.READY, info.Status);
            Assert.Equal(0, info.Progress);
            Assert.Null(info.Memo);
        }

        [Fact]
        public void StatusNameThatDoesNotMatchExactlyIsAnError()
        {
            // Matching is case-sensitive: lower-case complete is not COMPLETE, so the status is
            // ERROR and the memo names the bad value.
            ProgressInfo info = Parse("<Status>complete</Status><Progress>100</Progress>");

            Assert.Equal(TypeEnum.CONVERT_STATE.ERROR, info.Status);
            Assert.Contains("complete", info.Memo);
        }

        [Fact]
        public void ProgressThatDoesNotParseLeavesZero()
        {
            // An unparsable progress leaves 0 while a valid status is still read.
            ProgressInfo info = Parse("<Status>COMPLETE</Status><Progress>lots</Progress>");

            Assert.Equal(TypeEnum.CONVERT_STATE.COMPLETE, info.Status);
            Assert.Equal(0, info.Progress);
        }

        [Fact]
        public void MalformedXmlIsAnErrorWithTheExceptionText()
        {
            // An unclosed document gives ERROR with the exception text in the memo and progress
            // still 0.
            ProgressInfo info = new ProgressInfoXml().ParseInfo("<root><StatusInfo>");

            Assert.Equal(TypeEnum.CONVERT_STATE.ERROR, info.Status);
            Assert.False(string.IsNullOrEmpty(info.Memo));
            Assert.Equal(0, info.Progress);
        }
    }
}
