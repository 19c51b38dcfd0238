namespace DAL
{
    public partial class SQLInsertt
    {
        /// <summary>Stores one still-cut (JPEG) of a FaceStation user, face type 1 to 5.</summary>
        public bool InsertIntoTblUserFace_StillCut(ulong UserID, int FaceType, byte[] Image, int Length)
        {
            return DataBase.Execute("INSERT INTO tblUserFace_StillCut (User_ID, FaceType, Image, Length) VALUES (@p0, @p1, @p2, @p3)", (long)UserID, FaceType, Image, Length);
        }

        /// <summary>Stores one face template of a FaceStation user (face type 1 to 5, template 1 to 25).</summary>
        public bool InsertIntoTblUserFace_Template(ulong UserID, int FaceType, int TemplateNo, byte[] Template, int Size, int CheckSum, int Reserved,
            byte Compressed, int UpdatedIndex)
        {
            return DataBase.Execute("INSERT INTO tblUserFace_Template (User_ID, FaceType, TemplateNo, Template, Size, CheckSum, Compressed, UpdatedIndex) "
                + "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", (long)UserID, FaceType, TemplateNo, Template, Size, CheckSum, Compressed, UpdatedIndex);
        }
    }
}
