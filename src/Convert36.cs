/*
 * Converts signed 64-bit decimal text to base 36 and back.
 */
using System.Text;

/// <summary>
/// Decimal text to base-36 text (digits 0-9 then A-Z) and back.
/// </summary>
public static class Convert36
{
    private const string Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

    public static string IntToi36(string decimalText)
    {
        long value = long.Parse(decimalText);
        if (value == 0) return "0";
        bool negative = value < 0;
        StringBuilder sb = new StringBuilder();
        while (value != 0)
        {
            // Abs is needed because C# remainders keep the dividend's sign: -40 % 36 is -4, so -40
            // becomes "-14". Taking Abs of each remainder also avoids negating long.MinValue.
            sb.Insert(0, Digits[(int)System.Math.Abs(value % 36)]);
            value /= 36;
        }
        if (negative) sb.Insert(0, '-');
        return sb.ToString();
    }

    public static string i36ToInt(string base36Text)
    {
        // The text is upper-cased first, so "z" and "Z" both read as 35.
        string text = base36Text.ToUpperInvariant();
        bool negative = text.StartsWith("-");
        long value = 0;
        for (int i = negative ? 1 : 0; i < text.Length; i++)
        {
            value = value * 36 + Digits.IndexOf(text[i]);
        }
        return (negative ? -value : value).ToString();
    }
}
