/* Galviren_C_Code_DLL2.c: stands in for Galviren_C_Code_DLL2.dll, the PC node's protocol library
 * that mdiMPI.ClassDllApi imports (src/MPI/mdiMPI.DllApi.cs); built as a Linux shared object of that name.
 *
 * Default passwords (parameters 19..22): Adjust 1111, Setup 2222, Calibration 3333, Factory 4444.
 *
 * The PC node: node 0 (parameter 0), device "PC", module "MPI PC node", values
 *   1 Simulator value, 2 Sim. self-timed (follows value 1), 3 Signaling test (source: parameter 23);
 * magnitude 0..65535 = 0..100.0 % (DP 1, unit range 1000), status byte 0x00 ok, 0x20 out of
 * specification, 0x40 no media, 0x60 fail (code << 5, as in DATA_VAL). Parameters, default in brackets:
 *   0 Node number [0]        1 Value count [3]         2 Parameter count [25]   3 Protocol version [2.0]
 *   4 Buffer size [263]      5 Node type [PC node]     6 Reserved [0]           7 Broadcast nodes [254]
 *   8 COM port [3]           9 FTDI number [0 = auto]  10 Language [English]    11 Confirm [Yes]
 *   12 Self-timed period [0 ms]                         13 Simulator unit [%]
 *   14 Sim. overrange [95.0] 15 Sim. underrange [5.0]  16 Sim. overflow [98.0]  17 Sim. underflow [2.0]
 *   18 Password Monitoring [0] 19..22 passwords above  23 Signal test source [1] 24 USB power [On]
 *   25 Text selection [Short]
 * InitDatabase hands out (in the order of mdiMPI.SetControlledVariablesOffset):
 *   PC_NODE 0, VAL_SIM 1, VAL_SIM_SELF 2, VAL_SIGNALING_TEST 3, then the parameters 0..17, 19..25
 *   (PRM_NUM_PW_ADJUST - 1 = 18 is the Monitoring password, always 0).
 */
#define _GNU_SOURCE
#include <pthread.h>
#include <string.h>
#include "gvnode.h"

#define EXPORT	__attribute__((visibility("default")))
#define PRM_ARY	50			/* ushort[1,50] of the .pcc file */

enum {
	V_DEVICE, V_SIM, V_SIM_SELF, V_SIGNALING_TEST, V_COUNT
};

enum {
	P_NODE, P_VAL_COUNT, P_PRM_COUNT, P_PROTOCOL, P_BUFFER, P_NODE_TYPE, P_RESERVED,
	P_BROADCAST, P_COM, P_FTDI, P_LANG, P_CONF, P_SELF_TIMED, P_SIM_UNIT,
	P_SIM_OVERRANGE, P_SIM_UNDERRANGE, P_SIM_OVERFLOW, P_SIM_UNDERFLOW,
	P_PW_MONITORING, P_PW_ADJUST, P_PW_SETUP, P_PW_CALIBRATION, P_PW_SYSTEM,
	P_SIGNALING_SRC, P_POWER, P_TEXT_SEL, P_COUNT
};

static const char *const l_node_type[] = { "PC node", "VM node", "PM node", NULL };
static const char *const l_lang[] = { "English", "German", NULL };
static const char *const l_yes_no[] = { "Yes", "No", NULL };
static const char *const l_unit[] = { "%", "mm", "um", NULL };
static const char *const l_on_off[] = { "On", "Off", NULL };
static const char *const l_text[] = { "Short", "Long", NULL };

#define SIM_SCALE	1, 0, 1000		/* dp, base, range: 0..65535 = 0..100.0 */

static const gv_value pc_val[V_COUNT] = {
	{ "MPI PC node", "PC", GV_ACC(GV_MONITORING, 0), 0, 0xFF, 0, 0, 100, 0, 101, -1, -1 },
	{ "Simulator value", "%", GV_ACC(GV_MONITORING, 0), 0, 0xFF, V_SIM, SIM_SCALE, 102, P_SIM_UNIT, -1 },
	{ "Sim. self-timed", "%", GV_ACC(GV_MONITORING, 0), 0, 0xFF, V_SIM, SIM_SCALE, 103, P_SIM_UNIT, -1 },
	{ "Signaling test", "%", GV_ACC(GV_MONITORING, 0), 0, 0xFF, V_SIM, SIM_SCALE, 104, P_SIM_UNIT, P_SIGNALING_SRC },
};

#define RO(level)	GV_ACC(level, GV_RO)
#define RW(level)	GV_ACC(level, GV_RW)
#define PUSH(level)	GV_ACC(level, GV_RW | GV_A_PUSH)

static const gv_param pc_prm[P_COUNT] = {
	/* name, unit, value, access, lower, upper, default, dp, base, range, help, list, unit parameter */
	{ "Node number", "", 0, RW(GV_FACTORY), 0, 7, 0, 0, 0, 0, 110, NULL, -1 },
	{ "Value count", "", 0, RO(GV_FACTORY), 0, 255, V_COUNT - 1, 0, 0, 0, 111, NULL, -1 },
	{ "Parameter count", "", 0, RO(GV_FACTORY), 0, 255, P_COUNT - 1, 0, 0, 0, 112, NULL, -1 },
	{ "Protocol version", "", 0, RO(GV_FACTORY), 0, 255, 20, 1, 0, 0, 113, NULL, -1 },
	{ "Buffer size", "Byte", 0, RO(GV_FACTORY), 0, 1024, GV_FRAME, 0, 0, 0, 114, NULL, -1 },
	{ "Node type", "", 0, RO(GV_FACTORY), 0, 0, 0, 0, 0, 0, 115, l_node_type, -1 },
	{ "Reserved", "", 0, RO(GV_FACTORY), 0, 0, 0, 0, 0, 0, 116, NULL, -1 },
	{ "Broadcast nodes", "", V_SIM_SELF, RW(GV_SETUP), 0, 255, 0xFE, 0, 0, 0, 117, NULL, -1 },
	{ "COM port", "", 0, PUSH(GV_SETUP), 0, 255, 3, 0, 0, 0, 118, NULL, -1 },
	{ "FTDI number", "", 0, RW(GV_SETUP), 0, 255, 0, 0, 0, 0, 119, NULL, -1 },
	{ "Language", "", 0, PUSH(GV_MONITORING), 0, 0, 0, 0, 0, 0, 120, l_lang, -1 },
	{ "Confirm", "", 0, RW(GV_ADJUST), 0, 0, 0, 0, 0, 0, 121, l_yes_no, -1 },
	{ "Self-timed period", "ms", V_SIM_SELF, RW(GV_SETUP), 0, 60000, 0, 0, 0, 0, 122, NULL, -1 },
	{ "Simulator unit", "", V_SIM, RW(GV_SETUP), 0, 0, 0, 0, 0, 0, 123, l_unit, -1 },
	{ "Sim. overrange", "%", V_SIM, PUSH(GV_CALIBRATION), 0, 65535, 62259, SIM_SCALE, 124, NULL, P_SIM_UNIT },
	{ "Sim. underrange", "%", V_SIM, PUSH(GV_CALIBRATION), 0, 65535, 3277, SIM_SCALE, 125, NULL, P_SIM_UNIT },
	{ "Sim. overflow", "%", V_SIM, PUSH(GV_CALIBRATION), 0, 65535, 64225, SIM_SCALE, 126, NULL, P_SIM_UNIT },
	{ "Sim. underflow", "%", V_SIM, PUSH(GV_CALIBRATION), 0, 65535, 1311, SIM_SCALE, 127, NULL, P_SIM_UNIT },
	{ "Password Monitor", "", 0, RO(GV_FACTORY), 0, 9999, 0, 0, 0, 0, 128, NULL, -1 },
	{ "Password Adjust", "", 0, RW(GV_FACTORY), 0, 9999, 1111, 0, 0, 0, 129, NULL, -1 },
	{ "Password Setup", "", 0, RW(GV_FACTORY), 0, 9999, 2222, 0, 0, 0, 130, NULL, -1 },
	{ "Password Calibr.", "", 0, RW(GV_FACTORY), 0, 9999, 3333, 0, 0, 0, 131, NULL, -1 },
	{ "Password Factory", "", 0, RW(GV_FACTORY), 0, 9999, 4444, 0, 0, 0, 132, NULL, -1 },
	{ "Signal test source", "", V_SIGNALING_TEST, RW(GV_SETUP), 1, V_COUNT - 1, V_SIM, 0, 0, 0, 133, NULL, -1 },
	{ "USB power", "", 0, RW(GV_SETUP), 0, 0, 0, 0, 0, 0, 134, l_on_off, -1 },
	{ "Text selection", "", 0, RW(GV_SETUP), 0, 0, 0, 0, 0, 0, 135, l_text, -1 },
};

/* the 29 numbers of mdiMPI.SetControlledVariablesOffset, in its order */
static const uint8_t database[] = {
	P_NODE, V_SIM, V_SIM_SELF, V_SIGNALING_TEST, P_NODE, P_VAL_COUNT, P_PRM_COUNT, P_PROTOCOL,
	P_BUFFER, P_NODE_TYPE, P_RESERVED, P_BROADCAST, P_COM, P_FTDI, P_LANG, P_CONF, P_SELF_TIMED,
	P_SIM_UNIT, P_SIM_OVERRANGE, P_SIM_UNDERRANGE, P_SIM_OVERFLOW, P_SIM_UNDERFLOW,
	P_PW_ADJUST, P_PW_SETUP, P_PW_CALIBRATION, P_PW_SYSTEM, P_SIGNALING_SRC, P_POWER, P_TEXT_SEL
};

static uint16_t mag[V_COUNT], data[P_COUNT], edit[P_COUNT];
static uint8_t status[V_COUNT], editing[P_COUNT];

static void pc_changed(gv_node *n, uint8_t p)
{
	if (p == P_NODE)
		n->num = (uint8_t)(n->data[P_NODE] & 7);
}

static gv_node pc = {
	0, V_COUNT, P_COUNT, pc_val, pc_prm, mag, status, data, edit, editing, NULL, pc_changed
};

static pthread_mutex_t lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
static int ready;

static void enter(void)
{
	pthread_mutex_lock(&lock);
	if (!ready) {
		gv_init(&pc);
		ready = 1;
	}
}

static void leave(void)
{
	pthread_mutex_unlock(&lock);
}

/* request frame in the form PcPrepareFrame completes: [1] destination mask, [3] command | PC node */
static void request(uint8_t *fr, uint8_t dest, uint8_t cmd, uint8_t num, int len)
{
	memset(fr, 0, GV_FRAME);
	fr[1] = dest;
	fr[2] = (uint8_t)len;
	fr[3] = (uint8_t)(cmd | pc.num);
	fr[4] = num;
}

static void request16(uint8_t *fr, uint8_t dest, uint8_t cmd, uint8_t num, uint32_t d)
{
	request(fr, dest, cmd, num, 3);
	fr[5] = (uint8_t)(d >> 8);
	fr[6] = (uint8_t)d;
}

EXPORT uint8_t InitDatabase(uint8_t *resp)
{
	enter();
	memcpy(resp, database, sizeof database);
	leave();
	return (uint8_t)sizeof database;
}

EXPORT void InitPrmAry(void)
{
	enter();
	gv_init(&pc);
	leave();
}

EXPORT void InitPrmEditBuf(void)
{
	enter();
	gv_init_edit(&pc);
	leave();
}

EXPORT void DiscardEditMode(void)
{
	enter();
	memset(editing, 0, sizeof editing);
	leave();
}

EXPORT int PrHApplnGetParameterDataMag(uint8_t apln, uint8_t prm)
{
	int d = 0;

	(void)apln;
	enter();
	if (prm < P_COUNT)
		d = data[prm];
	leave();
	return d;
}

EXPORT uint8_t PrHApplnCheckPrmEdtMode(uint8_t prm, uint8_t node)
{
	uint8_t r = 0;

	enter();
	if (prm < P_COUNT && (node == pc.num || node == (1u << pc.num)))
		r = editing[prm];
	leave();
	return r;
}

EXPORT void PrHApplnSavePrmAry(uint16_t *ary)
{
	int i;

	enter();
	for (i = 0; i < PRM_ARY; i++)
		ary[i] = i < P_COUNT ? data[i] : 0;
	leave();
}

/* settable parameters within their borders are taken, the others keep their data */
EXPORT void PrHApplnInitPrmAry(uint16_t *ary)
{
	int i;

	enter();
	for (i = 0; i < P_COUNT && i < PRM_ARY; i++) {
		const gv_param *p = &pc_prm[i];

		if ((p->access & GV_A_SET) && ary[i] >= (p->list ? 0 : p->lower) && ary[i] <= gv_upper(p))
			data[i] = ary[i];
	}
	pc_changed(&pc, P_NODE);
	gv_init_edit(&pc);
	leave();
}

/* the PC node's own value, st the status byte as in DATA_VAL (code in bits 7..5, EnumSliderStatus);
 * values whose source is this value follow it */
EXPORT void PrHApplnWriteValue(uint8_t apln, uint8_t val, int32_t d, uint8_t st)
{
	int v;

	(void)apln;
	enter();
	if (val > 0 && val < V_COUNT) {
		mag[val] = (uint16_t)(d < 0 ? 0 : d > 0xFFFF ? 0xFFFF : d);
		status[val] = st >> 5;
		for (v = 1; v < V_COUNT; v++)
			if (v != val && gv_src_val(&pc, (uint8_t)v) == val) {
				mag[v] = mag[val];
				status[v] = status[val];
			}
	}
	leave();
}

EXPORT void PrHApplnGetValue(uint8_t apln, uint8_t val, uint8_t *fr)
{
	(void)apln;
	enter();
	gv_value_frame(&pc, val, (uint8_t)(1u << pc.num), fr);
	leave();
}

/* DATA_VAL of the PC node's value to the nodes of parameter "Broadcast nodes" */
EXPORT void PrHApplnBroadcastVal(uint8_t apln, uint8_t val, uint8_t *fr)
{
	(void)apln;
	enter();
	gv_value_frame(&pc, val, (uint8_t)data[P_BROADCAST], fr);
	leave();
}

EXPORT uint8_t PrHApplnTrnsReqValPfl(uint8_t apln, uint8_t dest, uint8_t val, uint8_t lang, uint8_t *fr)
{
	(void)apln;
	enter();
	request(fr, dest, GV_REQ_VAL_PFL, val, 2);
	fr[5] = lang;
	leave();
	return (uint8_t)(fr[2] + 8);
}

EXPORT void PrHApplnTrnsReqVal(uint8_t apln, uint8_t dest, uint8_t val, uint8_t *fr)
{
	(void)apln;
	enter();
	request(fr, dest, GV_REQ_VAL, val, 1);
	leave();
}

EXPORT void PrHApplnTrnsReqPrmPfl(uint8_t apln, uint8_t dest, uint8_t prm, uint8_t lang, uint8_t *fr)
{
	(void)apln;
	enter();
	request(fr, dest, GV_REQ_PRM_PFL, prm, 2);
	fr[5] = lang;
	leave();
}

EXPORT void PrHApplnTrnsReqPrm(uint8_t apln, uint8_t dest, uint8_t prm, uint8_t lang, uint8_t *fr)
{
	(void)apln;
	enter();
	request(fr, dest, GV_REQ_PRM, prm, 2);
	fr[5] = lang;
	leave();
}

EXPORT void PrHApplnTrnsSetPrm(uint8_t apln, uint8_t dest, uint8_t prm, int32_t d, uint8_t *fr)
{
	(void)apln;
	enter();
	request16(fr, dest, GV_SET_PRM, prm, (uint32_t)d);
	leave();
}

EXPORT void PrHApplnTrnsEdtPrm(uint8_t apln, uint8_t dest, uint8_t prm, int32_t d, uint8_t *fr)
{
	(void)apln;
	enter();
	request16(fr, dest, GV_EDIT_PRM, prm, (uint32_t)d);
	leave();
}

EXPORT void PrHApplnTrnsEdtDflt(uint8_t apln, uint8_t dest, uint8_t prm, uint8_t *fr)
{
	(void)apln;
	enter();
	request(fr, dest, GV_EDIT_RST_DFLT, prm, 1);
	leave();
}

/* master reset: [4] = highest access level reset */
EXPORT void PrHApplnTrnsSetDflt(uint8_t apln, uint8_t dest, uint8_t level, uint8_t *fr)
{
	(void)apln;
	enter();
	request(fr, dest, GV_SET_RST_DFLT, level, 1);
	leave();
}

EXPORT void PrHApplnTrnsReqRstDflt(uint8_t apln, uint8_t dest, uint8_t prm, uint8_t *fr)
{
	(void)apln;
	enter();
	request(fr, dest, GV_REQ_RST_DFLT, prm, 1);
	leave();
}

/* [5..6] = data set counter */
EXPORT void PrHApplnTrnsDatSetReq(uint8_t apln, uint8_t dest, uint8_t val, uint32_t cnt, uint8_t *fr)
{
	(void)apln;
	enter();
	request16(fr, dest, GV_REQ_DATA_SET, val, cnt);
	leave();
}

/* answers a frame addressed to the PC node, prepared ([0] = SOF) or plain ([0] = 0);
 * resp stays all zero when there is nothing to answer */
static void handle(const uint8_t *req, uint8_t *resp, int only, gv_live_fn live)
{
	uint8_t fr[GV_FRAME];

	enter();
	gv_plain(req, fr);
	memset(resp, 0, GV_FRAME);
	if ((fr[1] & (1u << pc.num)) && (!only || (fr[3] & GV_CMD) == only))
		gv_answer(&pc, fr, resp, live);
	leave();
}

EXPORT void PrHandler(uint8_t *req, uint8_t *resp)
{
	handle(req, resp, 0, NULL);
}

EXPORT void PrHandlerSetParam(uint8_t *req, uint8_t *resp)
{
	handle(req, resp, GV_SET_PRM, NULL);
}

EXPORT void PrHandlerReqRstDflt(gv_live_fn cb, uint8_t *req, uint8_t *resp)
{
	handle(req, resp, GV_REQ_RST_DFLT, cb);
}
