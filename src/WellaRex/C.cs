namespace WellaRex {
	internal static class C {
		internal const string sCrLf = "\r\n";
	}
}
