/* Controller variables that SID Builder reads from the debug information. */
enum PumpMode { PumpOff = 0, PumpManual = 1, PumpAuto = 2 };

struct Limits { short Low; short High; };
struct Record { unsigned short Code; enum PumpMode Mode; };

char ApplicationId[16] = "PlantApp_1.0";
unsigned short ToolCmdNonVolatileRequest = 0;
unsigned short ToolCmdNonVolatileGroupId = 0;
#ifndef CHANGED
int Speed = 1500;
#endif
unsigned char Flags;
#ifdef CHANGED
int Gain = 2;
#else
float Gain = 2.5f;
#endif
enum PumpMode Mode = PumpAuto;
struct Limits TankLimits = { -10, 90 };
short Table[3] = { 1, 2, 3 };
static int Counter = 7;
struct Record Events[4];

int read_counter(void) { return Counter + Table[0] + (int)Mode; }
