/*
 * Enumerates command categories. Only FileCopier, with value zero, is defined.
 */
namespace FileCopier.Data
{
    public enum CommandType
    {
        FileCopier = 0,// FileCopier Application
    }
}
