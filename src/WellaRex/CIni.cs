// Imported by ufWellaRex.18.cs (using static CIni); ini access itself is in ufWellaRex.
internal static class CIni { }
