/*
 * Holds NUnit tests for Wildcard, whose filters are written as two-character codes per character,
 * with "??" and "*" as wildcards. One test only asks IsFilterValid to accept six filters. Every
 * other test builds its own Wildcard from a filter and runs sample strings through one of two
 * helpers. IsAllPassed requires every sample to match, and IsAnyPassed must return false so that
 * none match. The tests share no state, so their order does not matter.
 */
using System.Collections.Generic;
using NUnit.Framework;

namespace ConfigToolGUI.Tools
{
    [TestFixture]
    class WildcardTests
    {
        [Test]
        public void ShouldFitToPattern()
        {
            // Checks only filter syntax, not matching; the test stops at the first invalid filter.
            var filters = new List<string>()
                              {
                                  "313233", "31??33", "3132*",
                                  "*3233", "3132*33", "31??32*33"
                              };

            // Starts true and only an invalid filter clears it, so an empty filter list would
            // pass.
            bool isAllPassed = true;

            foreach (var filter in filters)
            {
                if (!Wildcard.IsFilterValid(filter))
                {
                    isAllPassed = false;
                    break;
                }
            }

            Assert.IsTrue(isAllPassed);
        }

        [Test]
        public void ShouldMatchExample1Wiki()
        {
            var matches = new List<string>() {"123"};
            // "313233" becomes the regex "123$".
            var wildcard = new Wildcard("313233");

            // The test fails if the one sample does not match.
            bool isAllPassed = IsAllPassed(wildcard, matches);
            Assert.IsTrue(isAllPassed);
        }
        [Test]
        public void ShouldMatchExample2Wiki()
        {
            var matches = new List<string>() { "123", "103", "163" };
            // "31??33" becomes "1.3$", so any middle character fits.
            var wildcard = new Wildcard("31??33");

            bool isAllPassed = IsAllPassed(wildcard, matches);
            Assert.IsTrue(isAllPassed);
        }

        [Test]
        public void ShouldMatchExample3Wiki()
        {
            var matches = new List<string>() { "123", "12", "123453" };
            // "3132*" becomes "12[0-9a-fA-F]*$", so nothing or any hex digits may follow "12".
            var wildcard = new Wildcard("3132*");

            bool isAllPassed = IsAllPassed(wildcard, matches);
            Assert.IsTrue(isAllPassed);
        }
        [Test]
        public void ShouldMatchExample4Wiki()
        {
            // "123" and "123423" pass because only the last two characters, "23", are checked
            // after the star.
            var matches = new List<string>() { "123", "23", "123423" };
            // "*3233" also matches "23" because the star may match nothing.
            var wildcard = new Wildcard("*3233");

            bool isAllPassed = IsAllPassed(wildcard, matches);
            Assert.IsTrue(isAllPassed);
        }

        [Test]
        public void LetterPairsMatchTheirCharacters()
        {
            // "41" and "42" are the codes of "A" and "B".
            var wildcard = new Wildcard("4142*");

            // Both samples must match: "AB" leaves the star empty, and in "AB12" it covers "12".
            Assert.IsTrue(IsAllPassed(wildcard, new List<string>() { "AB", "AB12" }));
        }

        /// <summary>
        /// Returns false at the first sample that does not match and true otherwise, so an empty
        /// sequence returns true and its test passes with nothing checked.
        /// </summary>
        private static bool IsAllPassed(Wildcard wildcard, IEnumerable<string> matches)
        {
            bool isAllPassed = true;
            foreach (var match in matches)
            {
                if (!wildcard.IsMatch(match))
                {
                    isAllPassed = false;
                    break;
                }
            }
            return isAllPassed;
        }

        [Test]
        public void ShouldMatchExample6Wiki()
        {
            var matches = new List<string>()
                              {
                                  "1123", "1723453"
                              };
            // This value is never read, because the result of IsAllPassed replaces it.
            bool isAllPassed = true;
            // "31??32*33" becomes "1.2[0-9a-fA-F]*3$", e.g. "1723453" matches.
            var wildcard = new Wildcard("31??32*33");

            isAllPassed = IsAllPassed(wildcard, matches);
            Assert.IsTrue(isAllPassed);
        }

        [Test]
        public void ShouldMatchExample5Wiki()
        {
            // In "123" the star matches nothing between "12" and the final "3". In "123453" it
            // covers "345".
            var matches = new List<string>()
                              {
                                  "123", "123453"
                              };
            // This value is never read, because the result of IsAnyPassed replaces it.
            bool isAllPassed = true;
            var wildcard = new Wildcard("3132*33");

            isAllPassed = IsAllPassed(wildcard, matches);
            Assert.IsTrue(isAllPassed);
        }

        [Test]
        public void ShouldNotMatchExample4Wiki()
        {
            // "1234" fails because the pattern is anchored at the end and the text does not end in
            // "23".
            var matches = new List<string>() { "1234" };
            var wildcard = new Wildcard("*3233");

            // IsAnyPassed stops at the first match, so the assert fails as soon as one sample
            // matches.
            bool isAnyPassed = IsAnyPassed(wildcard, matches);
            Assert.IsFalse(isAnyPassed);
        }

        /// <summary>
        /// Returns true if any entry matches, so the tests assert false.
        /// </summary>
        private static bool IsAnyPassed(Wildcard wildcard, List<string> matches)
        {
            // Stays false for an empty list, so an assert-false test with no samples would also
            // pass.
            bool isAnyPassed = false;
            foreach (var match in matches)
            {
                if (wildcard.IsMatch(match))
                {
                    isAnyPassed = true;
                    break;
                }
            }
            return isAnyPassed;
        }

        [Test]
        public void ShouldNotMatchExample5Wiki()
        {
            // "13" has no "12", and "124" and "1234" do not end in "3", so none of them fit "12",
            // a run, then "3".
            var matches = new List<string>()
                              { "13", "124", "1234" };
            var wildcard = new Wildcard("3132*33");

            bool isAnyPassed = IsAnyPassed(wildcard, matches);
            Assert.IsFalse(isAnyPassed);
        }
        [Test]
        public void ShouldNotMatchExample3Wiki()
        {
            // Neither sample contains "12", which must come before the star.
            var matches = new List<string>() { "13", "134" };
            var wildcard = new Wildcard("3132*");

            bool isAnyPassed = IsAnyPassed(wildcard, matches);
            Assert.IsFalse(isAnyPassed);
        }
        [Test]
        public void ShouldNotMatchExample2Wiki()
        {
            // "233" has the right length, but its first character is "2", not "1". "1234" ends in
            // "4" rather than "3".
            var matches = new List<string>() { "233", "1234" };
            var wildcard = new Wildcard("31??33");

            bool isAnyPassed = IsAnyPassed(wildcard, matches);
            Assert.IsFalse(isAnyPassed);
        }

        [Test]
        public void ShouldNotMatchExample1Wiki()
        {
            // "12" lacks the final "3", and "1234" does not end in "123".
            var matches = new List<string>() { "12", "1234" };
            var wildcard = new Wildcard("313233");

            bool isAnyPassed = IsAnyPassed(wildcard, matches);
            Assert.IsFalse(isAnyPassed);
        }
        [Test]
        public void ShouldNotMatchExample6Wiki()
        {
            // "13" has no room for the single character and the "2". "124" and "1234" end in "4"
            // instead of the final "3".
            var matches = new List<string>()
                              {
                                  "13", "124", "1234"
                              };
            var wildcard = new Wildcard("31??32*33");

            bool isAnyPassed = IsAnyPassed(wildcard, matches);
            Assert.IsFalse(isAnyPassed);
        }
    }
}
