using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Melravik.Mirror.PeFormat.Symbols
{
	/// <summary>
	/// When .NET creates a COM wrapper around an object, it identifies itself as the MTA and will call CoInitialize with COINIT_MULTITHREADED.
	/// If you create a COM object on a thread as ApartmentState.STA, say with the Dia SDK, then it may return an unintended apartment pointer
	/// that is actually referencing the MTA. In this case, the apartment was correctly apartment-threaded, but the external process (our .NET app)
	/// would weirdly find itself as a multi-threaded client.
	/// </summary>
	/// <remarks>
	/// This class works around an issue when .NET callers are called from an STA apartment but actually enter an MTA apartment inadvertently because
	/// the CLR uses the MTA. This explicitly requests a unique interface pointer in the current apartment if we detect a cross-apartment call. Otherwise, it
	/// just passes the existing pointer along.
	/// </remarks>
	public unsafe class ComWrapper<T> where T : class
	{
		public ComWrapper(T comObject)
		{
			if (comObject == null)
				throw new ArgumentNullException("comObject");

			_comObject = comObject;
			// The raw IUnknown pointer is kept so later threads can build their own wrappers from
			// it.
			_pUnk = Marshal.GetIUnknownForObject(comObject);
			_wrapper = comObject;
			_threadID = Thread.CurrentThread.ManagedThreadId;
		}

		~ComWrapper()
		{
			// The IUnknown reference added in the constructor is released with the wrapper; there is
			// none when the constructor threw.
			if (_pUnk != IntPtr.Zero)
				Marshal.Release(_pUnk);
		}

		public T Object
		{
			get
			{
				T result;
				lock (this)
				{
					// Thread affinity keeps the check and the possible re-wrap on one OS thread,
					// so the stored thread id matches the thread that created the wrapper.
					Thread.BeginThreadAffinity();
					int currentThreadId = Thread.CurrentThread.ManagedThreadId;

					// On a thread other than the last caller, a fresh runtime wrapper is made for
					// the same IUnknown so calls go through the current apartment. Alternating
					// threads re-wrap on every switch.
					if (_threadID != currentThreadId)
					{
						_wrapper = (T)Marshal.GetUniqueObjectForIUnknown(_pUnk);
						_threadID = currentThreadId;
					}

					result = _wrapper;
					Thread.EndThreadAffinity();
				}

				// Read inside the lock, so the caller gets the wrapper made for its own thread.
				return result;
			}
		}

		T _comObject;
		IntPtr _pUnk;
		T _wrapper;
		int _threadID;
	}
}
