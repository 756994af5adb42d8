// Imported by ufWellaRex_Settings.cs (using static CIni); ini access itself is in ufWellaRex.
internal static class CIni { }
