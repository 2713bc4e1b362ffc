/// <summary>
/// Pairs each classic zone archive with the lowercase hex SHA-256 that must match before any
/// conflicting file is moved.
/// </summary>
internal static class ZoneHashes
{
    /// <summary>
    /// In each entry, index 0 is the path relative to the game folder, which goes through SafePath,
    /// and index 1 is the expected digest. There are nine entries, three per zone.
    /// </summary>
    internal static readonly string[][] Files =
    {
        new[] { "bazaar.s3d", "b3829f29bb76e05c1fe3de4b55a64b2d4711ca865c281b2deb48ce9cf749c173" },
        new[] { "bazaar_obj.s3d", "5872897f34c272d6a909142c20a7bfbb281bf4ab612831db15cf03260eecf83c" },
        new[] { "bazaar_chr.s3d", "ae2a903ecd4ad1a30e6bd1e1bb021165f377311ac72db398c88df432803da5f9" },
        new[] { "lavastorm.s3d", "daa1053f71320e1f5882417f3dadc0b65c55fb64c75f3a806bceb57bbceb24c3" },
        new[] { "lavastorm_obj.s3d", "f9148bb9c7f412031fda1dabb73be46b71876c62550510231bac8d95df78714f" },
        new[] { "lavastorm_chr.s3d", "65c62223923b9c7e21d487f4a83d8f9a22bc39734e8fa84e1435e6bd9116c370" },
        new[] { "ecommons.s3d", "7239ac9d1fac7074dacda00b4673c0cd1b791d87b568224610f0820df613019a" },
        new[] { "ecommons_obj.s3d", "1dc85053e76514d49d2e9245058a4ddd020c338e241764f3304f8333707c77b5" },
        new[] { "ecommons_chr.s3d", "bf64229fb3197a72108c4270d1e92ccd9877b3cb0d687cd88c08c9ac18eb9f1a" }
    };
}
