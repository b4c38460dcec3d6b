namespace Nordalix.TemplateManager.Addin.Utils
{
	using System;

	/// <summary>
	/// A disposable that takes a start and an end function.
	/// </summary>
	class LambdaDisposable : IDisposable
	{
		/// <summary>
		/// Creates a disposable instance that does nothing when entering and leaving
		/// the scope.
		/// </summary>
		public static readonly IDisposable Dummy = new LambdaDisposable(() => { }, () => { });

		/// <summary>
		/// Store the end action
		/// </summary>
		private readonly Action _mEndAction;

		/// <summary>
		/// Creates and initializes a Lambda disposable instance.
		/// </summary>
		/// <param name="start">starting lambda function</param>
		/// <param name="end">ending lambda function</param>
		public LambdaDisposable(Action start, Action end)
		{
			// The start action runs right away in the constructor, so the scope is entered when
			// the object is created, not when it is first used.
			start();
			_mEndAction = end;
		}

		/// <summary>
		/// Dispose the instance by running the end lambda function.
		/// </summary>
		public void Dispose()
		{
			// Each Dispose call runs the end action again; calling it twice repeats the end work.
			_mEndAction();
		}
	}
}
