namespace FileCopier.Switches
{
    /// <summary>
    /// Unknown and Default both make the factory run the server.
    /// </summary>
    public enum FileCopierMode
    {
        Default = 0, // Server Mode
        Help = 1, // Help
        QueryAvailable = 2, // Query available  
        QueryShutDown = 3, // Query Shut Down
        CopyFileCommand = 4, // Send a copy file command
        ForceServer = 5, // Force as Node Server
        Unknown = 6 // Unknown                
    }
}
