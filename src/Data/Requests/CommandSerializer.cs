/*
 * Fixes DataSerializer to Command so that requests can be parsed from XML.
 */
namespace FileCopier.Data.Requests 
{
    public class CommandSerializer : DataSerializer<Command>
    {
    }
}
