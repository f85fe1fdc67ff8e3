namespace XInputDotNetPure { }
