/*
 * Checks the shared base types: NotifierObject fills in the changed property's name,
 * DelegatedCommand and ParameterizedCommand run their actions and consult their conditions, and
 * UiString keeps null as null in both directions.
 */
using System.Collections.Generic;
using Melravik;
using Xunit;

namespace AssemblyAnalyzer.Tests.Core
{
    public class CoreTests
    {
        /// <summary>
        /// OnPropertyChanged is called with no argument, and the test expects "Count" to be
        /// reported, so the name is filled in from the calling property.
        /// </summary>
        private class Sample : NotifierObject
        {
            private int _count;

            public int Count
            {
                get { return _count; }
                set { _count = value; OnPropertyChanged(); }
            }
        }

        [Fact]
        public void NotifierObjectNamesTheChangedProperty()
        {
            var sample = new Sample();
            var names = new List<string>();
            sample.PropertyChanged += (sender, e) => names.Add(e.PropertyName);

            sample.Count = 3;

            Assert.Equal(new[] { "Count" }, names);
        }

        [Fact]
        public void DelegatedCommandExecutesAndAsksItsCondition()
        {
            int runs = 0;
            bool enabled = false;
            // The condition is re-evaluated on every CanExecute call, which is why flipping
            // enabled changes the next answer.
            var command = new DelegatedCommand(() => runs++, () => enabled);

            Assert.False(command.CanExecute(null));
            enabled = true;
            Assert.True(command.CanExecute(null));
            // The parameterless action ignores whatever parameter Execute receives.
            command.Execute("ignored");
            Assert.Equal(1, runs);
            // A command built without a condition is always executable.
            Assert.True(new DelegatedCommand(() => { }).CanExecute(null));
        }

        [Fact]
        public void ParameterizedCommandHandsOnItsParameter()
        {
            object received = null;
            var command = new ParameterizedCommand(p => received = p, p => p is string);

            // 42 fails the string predicate, so CanExecute is false. The parameter is passed to
            // both the condition and the action.
            Assert.False(command.CanExecute(42));
            Assert.True(command.CanExecute("a"));
            command.Execute("a");
            Assert.Equal("a", received);
        }

        [Fact]
        public void UiStringCarriesItsTextAndKeepsNull()
        {
            var text = UiString.FromString("Types");

            Assert.Equal("Types", text.Value);
            Assert.Equal("Types", (string)text);
            Assert.Equal("Types", text.ToString());
            Assert.Null(UiString.FromString(null));
            // Casting a null UiString to string gives null instead of throwing.
            Assert.Null((string)(UiString)null);
        }
    }
}
