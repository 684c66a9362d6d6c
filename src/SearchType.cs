namespace niconicoSeigaGetter
{
    //検索種別
    public enum SearchType
    {
        Keyword,
        Tag,
        IllustratorList
    }
}
