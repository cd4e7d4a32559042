namespace NorleRel.Designer.Model
{
    /// <summary>
    /// 项目实体类型
    /// </summary>
    public enum ProjectEntityType
    {
        LibrarySchema,
    }
}
