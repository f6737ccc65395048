namespace EXIFLOG
{
  public static class Util
  {

    /// <summary>
    /// Get first letter of each word in string
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    public static string Initials(string s)
    {
      // Throws on an empty string. After the first character, it takes each character that follows
      // a whitespace. For example, "Light Frame" gives "LF".
      string result = "";
      result += s[0].ToString();
      bool wasLastCharacterWhitespace = false;
      for (int i = 1; i < s.Length; i++)
      {
        if (wasLastCharacterWhitespace)
        {
          result += s[i].ToString();
          wasLastCharacterWhitespace = false;
        }
        if (char.IsWhiteSpace(s[i]))
          wasLastCharacterWhitespace = true;
      }
      return result;
    }
  } // class Util
}
