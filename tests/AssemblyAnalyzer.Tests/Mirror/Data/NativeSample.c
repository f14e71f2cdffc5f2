/* Source of NativeSample.dll, the small native PE of the Mirror tests: two exports, one import,
   a string, a dialog and a bitmap (NativeSample.rc, Pixel.bmp). Built with Debian's mingw-w64
   cross compiler:
   i686-w64-mingw32-windres NativeSample.rc -O coff -o NativeSample.res
   i686-w64-mingw32-gcc -O1 -fno-asynchronous-unwind-tables -nostdlib -shared -s
       -Wl,--entry,_DllMain@12 -Wl,--no-insert-timestamp -o NativeSample.dll
       NativeSample.c NativeSample.res -lkernel32 */
__declspec(dllimport) void __stdcall Sleep(unsigned long milliseconds);

const char Greeting[] = "Hello from the sample";

__declspec(dllexport) int __cdecl Add(int a, int b)
{
    if (a > b)
        return a - b;
    Sleep(0);
    return a + b;
}

__declspec(dllexport) const char *__cdecl GetGreeting(void)
{
    return Greeting;
}

int __stdcall DllMain(void *instance, unsigned long reason, void *reserved)
{
    return 1;
}
