/* Stand-in for the CAD host's native DGN bind operator (AcXrefEsw.arx): says on standard output that it ran. */
#include <stdio.h>

void DgnBindOperator(void)
{
    printf("DGN bind operator (stand-in) ran.\n");
    fflush(stdout);
}
