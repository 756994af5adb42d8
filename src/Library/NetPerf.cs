/*
 * Counts TCP and UDP bytes sent and received per process id from kernel network events, plus a
 * running total over all processes. StartPresenter runs StartEtwSession on a pool thread, where
 * Source.Process blocks and the handlers add into Counter and Sum. GetCount and GetCounterAndReset
 * read these from other threads under the same lock. StopPresenter disposes the session, which
 * ends Process and lets that thread leave its using block.
 */
using WellaRex;
using Microsoft.Diagnostics.Tracing;
using Microsoft.Diagnostics.Tracing.Parsers;
using Microsoft.Diagnostics.Tracing.Parsers.Kernel;
using Microsoft.Diagnostics.Tracing.Session;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading.Tasks;

namespace Library {
	public sealed class NetPerf: IDisposable {
		/// <summary>
		/// Lock shared by the event handlers and the readers. After construction, Counter and Sum
		/// are changed only while it is held.
		/// </summary>
		private object locker = 0;
		/// <summary>
		/// Key under which GetCounterAndReset stores the overall total in the dictionary it hands
		/// over.
		/// </summary>
		internal const int PidSum = int.MinValue;
		internal CCount Sum;
		private TraceEventSession etwSession;
		private bool stopRequested;
		private bool processing;
		internal Dictionary<int, CCount> Counter;

		internal static NetPerf StartPresenter() {
			NetPerf r = new NetPerf();
			Task.Run(r.StartEtwSession);
			return r;
		}

		/// <summary>
		/// If Dispose throws, this returns false and leaves netPerf unchanged. On success the
		/// caller's reference is set to null.
		/// </summary>
		internal static bool StopPresenter(ref NetPerf netPerf) {
			if(netPerf == null) {
				throw new Exception("StopPresenter(): netPerf is null.");
			}
			bool r = true;
			try {
				netPerf.Dispose();
				netPerf = null;
			} catch {
				r = false;
			}
			return r;
		}

		private NetPerf() {
			ResetCounterAndSum();
		}

		private void StartEtwSession() {
			try {
				using(etwSession = new TraceEventSession("MyKernelAndClrEventsSession")) {
					etwSession.EnableKernelProvider(
						KernelTraceEventParser.Keywords.NetworkTCPIP, KernelTraceEventParser.Keywords.None);
					// All eight handlers follow one pattern: the event's size is added to Sum and
					// to the entry for its process id, and the entry is created the first time
					// that id is seen. For example, receives of 100 and 40 bytes for pid 42 give
					// Counter[42].Receive = 140 and Sum.Receive = 140.
					etwSession.Source.Kernel.TcpIpRecv += (TcpIpTraceData data) => {
						lock(locker) {
							ulong d = (ulong)data.size;
							Sum.Receive += d;
							if(Counter.TryGetValue(data.ProcessID, out CCount c)) {
								c.Receive += d;
							} else {
								Counter.Add(data.ProcessID, new CCount { Receive = d });
							}
						}
					};
					etwSession.Source.Kernel.TcpIpSend += (TcpIpSendTraceData data) => {
						lock(locker) {
							ulong d = (ulong)data.size;
							Sum.Send += d;
							if(Counter.TryGetValue(data.ProcessID, out CCount c)) {
								c.Send += d;
							} else {
								Counter.Add(data.ProcessID, new CCount { Send = d });
							}
						}
					};
					etwSession.Source.Kernel.TcpIpRecvIPV6 += (TcpIpV6TraceData data) => {
						lock(locker) {
							ulong d = (ulong)data.size;
							Sum.Receive += d;
							if(Counter.TryGetValue(data.ProcessID, out CCount c)) {
								c.Receive += d;
							} else {
								Counter.Add(data.ProcessID, new CCount { Receive = d });
							}
						}
					};
					etwSession.Source.Kernel.TcpIpSendIPV6 += (TcpIpV6SendTraceData data) => {
						lock(locker) {
							ulong d = (ulong)data.size;
							Sum.Send += d;
							if(Counter.TryGetValue(data.ProcessID, out CCount c)) {
								c.Send += d;
							} else {
								Counter.Add(data.ProcessID, new CCount { Send = d });
							}
						}
					};
					etwSession.Source.Kernel.UdpIpRecv += (UdpIpTraceData data) => {
						lock(locker) {
							ulong d = (ulong)data.size;
							Sum.Receive += d;
							if(Counter.TryGetValue(data.ProcessID, out CCount c)) {
								c.Receive += d;
							} else {
								Counter.Add(data.ProcessID, new CCount { Receive = d });
							}
						}
					};
					etwSession.Source.Kernel.UdpIpSend += (UdpIpTraceData data) => {
						lock(locker) {
							ulong d = (ulong)data.size;
							Sum.Send += d;
							if(Counter.TryGetValue(data.ProcessID, out CCount c)) {
								c.Send += d;
							} else {
								Counter.Add(data.ProcessID, new CCount { Send = d });
							}
						}
					};
					etwSession.Source.Kernel.UdpIpRecvIPV6 += (UpdIpV6TraceData data) => {
						lock(locker) {
							ulong d = (ulong)data.size;
							Sum.Receive += d;
							if(Counter.TryGetValue(data.ProcessID, out CCount c)) {
								c.Receive += d;
							} else {
								Counter.Add(data.ProcessID, new CCount { Receive = d });
							}
						}
					};
					etwSession.Source.Kernel.UdpIpSendIPV6 += (UpdIpV6TraceData data) => {
						lock(locker) {
							ulong d = (ulong)data.size;
							Sum.Send += d;
							if(Counter.TryGetValue(data.ProcessID, out CCount c)) {
								c.Send += d;
							} else {
								Counter.Add(data.ProcessID, new CCount { Send = d });
							}
						}
					};
					// Blocks this pool thread, delivering events to the handlers above, until the
					// session is disposed.
					lock(locker) {
						if(stopRequested) {
							return;
						}
						processing = true;
					}
					etwSession.Source.Process();
				}
			} catch(Exception eException) {
				MessageBox.Show("StartEtwSession(): " + eException.Message);
				// Kernel tracing needs administrator rights, 
				// otherwise you may got Access Denied exception.
			}
		}

		private void ResetCounterAndSum() {
			Counter = new Dictionary<int, CCount>();
			Sum = new CCount();
		}

		/// <summary>
		/// Returns the live CCount for pid, or null if no traffic was recorded for it. Its fields
		/// keep changing as events arrive.
		/// </summary>
		internal CCount GetCount(int pid) {
			CCount r;
			lock(locker) {
				Counter.TryGetValue(pid, out r);
			}
			return r;
		}

		internal Dictionary<int, CCount> GetCounterAndReset() {
			Dictionary<int, CCount> r = Counter;
			lock(locker) {
				if(Counter == null) {
					ufDebug.Write("GetCounterAndReset(): Counter null");
					return null;
				}
				if(Sum == null) {
					ufDebug.Write("GetCounterAndReset(): Sum null");
					return null;
				}
				// The returned dictionary holds the per-process totals plus the overall total
				// under PidSum. Fresh empty totals then replace both, so the next call covers only
				// traffic since this one.
				Counter.Add(PidSum, Sum);
				ResetCounterAndSum();
			}
			return r;
		}

		public void Dispose() {
			try {
				// Disposing the session makes Process return in StartEtwSession. Any exception
				// here is dropped.
				lock(locker) {
					stopRequested = true;
					if(!processing) {
						return;
					}
				}
				etwSession?.Dispose();
			} catch {
			}
		}

		internal class CCount {
			internal ulong Receive;
			internal ulong Send;
		}
	}
}
