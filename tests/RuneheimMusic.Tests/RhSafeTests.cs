/*
 * Tests RhSafe's helpers: Swallowed's warnings, field references by name or FieldInfo, static
 * field references and method delegates, and what each gives when its target is missing.
 */
using System;
using System.Reflection;
using Xunit;

namespace RuneheimMusic.Tests
{
    public class RhSafeTests
    {
        class Sample
        {
            public int count = 3;
            public static string label = "a";
            public int Twice(int x) { return x * 2; }
        }

        [Fact]
        public void SwallowedWarnsOncePerPlace()
        {
            // The three calls in the loop give one warning and the fourth call gives another, so
            // two in all.
            Assert.Equal(2, Host.Warnings(() =>
            {
                for (int i = 0; i < 3; i++) RhSafe.Swallowed(new InvalidOperationException("first"));
                RhSafe.Swallowed(new InvalidOperationException("second"));
            }));
        }

        [Fact]
        public void FieldRefsReadAndWriteRealFieldsElseGiveAHarmlessOneAndOneWarning()
        {
            var s = new Sample();
            var byName = RhSafe.FieldRef<Sample, int>("count");
            byName(s) = 5;
            Assert.Equal(5, s.count);
            var byField = RhSafe.FieldRef<Sample, int>(typeof(Sample).GetField("count"));
            Assert.Equal(5, byField(s));
            var label = RhSafe.StaticFieldRef<string>(typeof(Sample), "label");
            label() = "b";
            Assert.Equal("b", Sample.label);

            // Six failed lookups give three warnings, one for each of the three kinds of call, and
            // each failed reference still reads as the default: 0 or null.
            Assert.Equal(3, Host.Warnings(() =>
            {
                for (int i = 0; i < 2; i++)
                {
                    Assert.Equal(0, RhSafe.FieldRef<Sample, int>("missing")(s));
                    Assert.Equal(0, RhSafe.FieldRef<Sample, int>((FieldInfo)null)(s));
                    Assert.Null(RhSafe.StaticFieldRef<string>(typeof(Sample), "missing")());
                }
            }));
        }

        [Fact]
        public void MethodDelegateCallsTheMethodOrIsNull()
        {
            var twice = RhSafe.MethodDelegate<Func<Sample, int, int>>(typeof(Sample).GetMethod("Twice"));
            Assert.Equal(8, twice(new Sample(), 4));
            // A null method gives a null delegate rather than throwing.
            Assert.Null(RhSafe.MethodDelegate<Func<Sample, int, int>>(null));
        }
    }
}
