namespace Library
{
	// using（別名・static）で参照されるだけのクラス
	internal static class CCmnApp { }
	internal static class CmnApp_Cs { }
	internal static class Common_Cs { }
}
