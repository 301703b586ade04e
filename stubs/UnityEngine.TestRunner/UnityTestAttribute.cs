// Stand-in for Unity's UnityEngine.TestTools.UnityTestAttribute: an NUnit test whose IEnumerator is driven
// through the engine's frames (yield null = one frame; yield instructions and nested routines wait their frames).
using System;
using System.Collections;
using System.Runtime.ExceptionServices;
using NUnit.Framework;
using NUnit.Framework.Interfaces;
using NUnit.Framework.Internal;
using NUnit.Framework.Internal.Builders;
using NUnit.Framework.Internal.Commands;

namespace UnityEngine.TestTools
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
	public class UnityTestAttribute : NUnitAttribute, ISimpleTestBuilder, IWrapTestMethod, IImplyFixture
	{
		// A test that has not ended after this many frames fails instead of hanging.
		public const int MaxFrames = 100000;

		// The IEnumerator is the test's result: tell NUnit a result is expected; the command below never compares it.
		public TestMethod BuildFrom(IMethodInfo method, NUnit.Framework.Internal.Test suite)
		{
			return new NUnitTestCaseBuilder().BuildTestMethod(method, suite, new TestCaseParameters { ExpectedResult = null });
		}

		public TestCommand Wrap(TestCommand command) => new EnumeratorCommand(command);

		sealed class EnumeratorCommand : DelegatingTestCommand
		{
			public EnumeratorCommand(TestCommand inner) : base(inner) { }

			public override TestResult Execute(TestExecutionContext context)
			{
				var test = (TestMethod)Test;
				var routine = test.Method.Invoke(context.TestObject, test.Arguments) as IEnumerator;
				if (routine != null)
					Run(routine);
				context.CurrentResult.SetResult(ResultState.Success);
				return context.CurrentResult;
			}
		}

		// Runs the routine up to its first yield, then one Engine.Frame() at a time until it ends.
		static void Run(IEnumerator routine)
		{
			var c = Coroutines.Start(routine, null);
			for (int frames = 0; !c._done; frames++)
			{
				if (frames >= MaxFrames)
				{
					Coroutines.Stop(c);
					Assert.Fail("The [UnityTest] did not end within " + MaxFrames + " frames.");
				}
				Engine.Frame();
			}
			if (c._exception != null)
				ExceptionDispatchInfo.Capture(c._exception).Throw();
		}
	}
}
