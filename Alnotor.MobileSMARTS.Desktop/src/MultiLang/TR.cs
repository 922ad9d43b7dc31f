namespace MultiLang
{
    /// <summary>
    /// Перевод строк интерфейса. Таблицы переводов не поставляются, поэтому текст возвращается как есть.
    /// </summary>
    public static class TR
    {
        public static string Translate(string id, string text)
        {
            return text;
        }
    }
}
