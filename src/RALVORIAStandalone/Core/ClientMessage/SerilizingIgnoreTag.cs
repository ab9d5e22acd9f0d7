/*
 * Numbered from 1; CLUSTER and CLIENT follow implicitly as 2 and 3.
 */
namespace RALVORIAStandalone.Core.ClientMessage
{
    public enum SerilizingIgnoreTag
    {
        DATABASE = 1,
        CLUSTER,
        CLIENT
    }
}
