namespace Alnotor
{
    /// <summary>
    /// Локализация строк. Таблицы переводов не поставляются, поэтому текст возвращается как есть.
    /// </summary>
    public static class LR
    {
        public static string Get(string text)
        {
            return text;
        }
    }
}
