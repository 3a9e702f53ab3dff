namespace FWUpdater
{
  using System;

  /// <summary>
  /// Array and string helpers used by the main window
  /// </summary>
  public static class Extensions
  {
    /// <summary>
    /// sets every element of the array to value
    /// </summary>
    public static void Fill<T>(this T[] array, T value)
    {
      for (int i = 0; i < array.Length; i++)
      {
        array[i] = value;
      }
    }

    /// <summary>
    /// returns a new array holding array followed by tail
    /// </summary>
    public static T[] Append<T>(this T[] array, T[] tail)
    {
      T[] result = new T[array.Length + tail.Length];
      Array.Copy(array, result, array.Length);
      Array.Copy(tail, 0, result, array.Length, tail.Length);
      return result;
    }

    /// <summary>
    /// returns length bytes from start, fewer where the array ends before
    /// </summary>
    public static byte[] Mid(this byte[] array, int start, int length)
    {
      length = Math.Max(0, Math.Min(length, array.Length - start));
      byte[] result = new byte[length];
      Array.Copy(array, start, result, 0, length);
      return result;
    }

    /// <summary>
    /// returns the string from start to its end
    /// </summary>
    public static string Mid(this string text, int start)
    {
      return text.Substring(start);
    }

    /// <summary>
    /// returns a new array without the count bytes at start
    /// </summary>
    public static byte[] Remove(this byte[] array, int start, int count)
    {
      byte[] result = new byte[array.Length - count];
      Array.Copy(array, result, start);
      Array.Copy(array, start + count, result, start, array.Length - start - count);
      return result;
    }

    /// <summary>
    /// returns the last length characters of the string
    /// </summary>
    public static string Right(this string text, int length)
    {
      return text.Substring(text.Length - length);
    }
  }
}
