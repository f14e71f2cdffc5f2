/*
 * Each test gets its own SandboxController, because xUnit creates a new class instance per test,
 * and Dispose unloads that controller afterwards. The tests create Counter objects in the sandbox
 * by invoking a constructor with an argument parsed from text. They then read object text, run a
 * method through MethodParametersViewModel, read a field, delete objects to free their names, and
 * check how a constructor's exception comes back.
 */
using System;
using Melravik.PeInspector.Reflection;
using Melravik.PeInspector.Sandbox;
using Xunit;

namespace AssemblyAnalyzer.Tests.Sandbox
{
    /// <summary>
    /// Drives the object sandbox from the client side, as its view models do, with a second
    /// AppDomain whose base is the test output folder.
    /// </summary>
    public class SandboxTests : IDisposable
    {
        /// <summary>
        /// A ReflectionLoadContext lets runtime types and members from this assembly be passed to
        /// the sandbox directly.
        /// </summary>
        private readonly SandboxController _sandbox = new SandboxController(new ReflectionLoadContext());

        public void Dispose() { _sandbox.Unload(); }

        private SandboxObjectController NewCounter(string count)
        {
            var ctor = typeof(Counter).GetConstructor(new[] { typeof(int) });
            // The constructor has no target. The parsed int becomes its argument, and the new
            // object is named counter1.
            return _sandbox.Invoke(ctor, null, new[] { _sandbox.Parse(count, typeof(int)) }, "counter1");
        }

        [Fact]
        public void ConstructorCreatesTheObjectInTheSandboxDomain()
        {
            var counter = NewCounter("7");

            Assert.Equal(typeof(Counter), counter.ObjectType);
            Assert.Equal("counter1", counter.Name);
            // ToString runs inside the sandbox, so it reports that domain's name, Sandbox.
            Assert.Equal("7 in Sandbox", counter.GetObjectText());
        }

        [Fact]
        public void MethodRunsWithArgumentsParsedFromText()
        {
            var counter = NewCounter("7");
            bool invalidated = false;
            counter.TextInvalidated += (sender, e) => invalidated = true;
            // The dialog is bound to Add, and its result will be named sum1.
            var dialog = new MethodParametersViewModel(typeof(Counter).GetMethod("Add"), null, _sandbox) { ResultName = "sum1" };
            dialog.InstanceParameter.SelectValue(counter);
            dialog.Arguments[0].Text = "35";

            // Executing the command invokes Add(35) on the counter holding 7, which returns 42.
            dialog.ExecuteCommand.Execute(null);

            Assert.True(dialog.ShouldClose);
            Assert.Equal("42", dialog.ReturnValue.GetObjectText());
            // After the call, the instance's text is invalidated, because the method may have
            // changed the object.
            Assert.True(invalidated);
            Assert.Equal("42 in Sandbox", counter.GetObjectText());
        }

        [Fact]
        public void FieldValueBecomesAnObject()
        {
            // Reading Count makes a separate sandbox object, count1, that holds the int value.
            var count = _sandbox.GetField(typeof(Counter).GetField("Count"), NewCounter("7").ObjectRef, "count1");

            Assert.Equal(typeof(int), count.ObjectType);
            Assert.Equal("7", count.GetObjectText());
        }

        [Fact]
        public void DeletingAnObjectFreesItsName()
        {
            var counter = NewCounter("7");
            // counter1 is taken, so the next generated name is counter2.
            Assert.Equal("counter2", _sandbox.GenerateName("counter"));

            _sandbox.Delete(counter);

            // After the delete, counter1 is free again and is handed out once more.
            Assert.Equal("counter1", _sandbox.GenerateName("counter"));
        }

        [Fact]
        public void ThrowingConstructorRaisesSandboxException()
        {
            var ctor = typeof(FaultyCounter).GetConstructor(Type.EmptyTypes);

            // The constructor's exception comes back as a SandboxException that carries its
            // message.
            var e = Assert.Throws<SandboxException>(() => _sandbox.Invoke(ctor, null, new SandboxObjectRef[0], "faulty1"));

            Assert.Equal("No counter today.", e.Message);
            // The exception's type is resolved through the controller's load context.
            Assert.Equal(typeof(InvalidOperationException), e.ExceptionRef.objectType.Resolve(_sandbox.LoadContext));
        }

        [Fact]
        public void TextThatDoesNotConvertLeavesTheArgumentUnparsed()
        {
            var dialog = new MethodParametersViewModel(typeof(Counter).GetConstructor(new[] { typeof(int) }), null, _sandbox);

            // "seven" does not convert to int.
            dialog.Arguments[0].Text = "seven";

            Assert.False(dialog.Arguments[0].IsParsed);
            // While an argument is unparsed, the command stays disabled.
            Assert.False(dialog.ExecuteCommand.CanExecute(null));
        }
    }
}
