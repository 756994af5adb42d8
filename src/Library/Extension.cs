namespace Library.Extension
{
	internal static class ArrayExtension
	{
		// 末尾に 1 要素を追加した新しい配列を返す
		internal static T[] Append2<T>(this T[] array, T item)
		{
			var a = new T[array.Length + 1];
			array.CopyTo(a, 0);
			a[array.Length] = item;
			return a;
		}
	}
}
