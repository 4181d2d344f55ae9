/* Stand-in for Windows' user32.dll under Mono, built as libuser32.so beside the exe.
   It holds the one call the program makes, MessageBeep, which rings the terminal bell. */
#include <stdio.h>

int MessageBeep(unsigned int type)
{
	(void)type;
	fputc('\a', stderr);
	return 1;
}
