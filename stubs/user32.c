/* Stand-in for Windows' user32.dll: Mono maps user32.dll to its own library, which lacks
 * SetProcessDPIAware, so the build compiles this into libuser32.dll.so beside Setup.exe. */
int SetProcessDPIAware(void) { return 1; }
