/* Stand-in for Windows' Powrprof.dll, built as bin/libPowrprof.so where Mono looks for it beside renbetec.exe.
 * SetSuspendState prints the call and returns success; it suspends nothing. */
#include <stdio.h>

int SetSuspendState(int hibernate, int forceCritical, int disableWakeEvent)
{
	printf("SetSuspendState(%d, %d, %d)\n", hibernate, forceCritical, disableWakeEvent);
	fflush(stdout);
	return 1;
}
