/* gvnode.h: one node of the Galviren bus, shared by the stand-in
 * PC node library (Galviren_C_Code_DLL2.c) and the stand-in bus nodes (nodes.c). */
#ifndef GVNODE_H
#define GVNODE_H

#include <stdint.h>

#define GV_FRAME	263	/* byte[1,263] of the C# side */
#define GV_SOF		0x5A
#define GV_EOF		0xA5

/* identifier: command in bits 7..3, sending node in bits 2..0 */
enum {
	GV_DATA_VAL = 0x00, GV_DATA_VAL_PFL = 0x08, GV_DATA_PRM = 0x10, GV_DATA_PRM_PFL = 0x18,
	GV_DATA_SET = 0x28, GV_DATA_RST_DFLT = 0x38,
	GV_SET_VAL_PFL = 0x48, GV_SET_PRM = 0x50, GV_SET_RST_DFLT = 0x78,
	GV_REQ_VAL = 0x80, GV_REQ_VAL_PFL = 0x88, GV_REQ_PRM = 0x90, GV_REQ_PRM_PFL = 0x98,
	GV_REQ_DATA_SET = 0xA8, GV_REQ_RST_DFLT = 0xB8,
	GV_EDIT_PRM = 0xD0, GV_EDIT_RST_DFLT = 0xF8,
	GV_CMD = 0xF8, GV_NODE = 0x07
};

/* format byte (EnumFormatID) */
enum {
	GV_F_SCALABLE = 0x01, GV_F_IMPACT = 0x02, GV_F_NUMLIST = 0x04, GV_F_TEXTLIST = 0x08,
	GV_F_DATASET = 0x10, GV_F_LINK = 0x20, GV_F_FUNCTION = 0x40, GV_F_SELFTIMED = 0x80
};

/* access byte: user level in bits 3..1 (StructAccessID) */
enum { GV_A_EXT = 0x01, GV_A_SET = 0x10, GV_A_EDIT = 0x20, GV_A_PUSH = 0x40 };
enum { GV_MONITORING, GV_ADJUST, GV_SETUP, GV_CALIBRATION, GV_FACTORY };
#define GV_ACC(level, flags)	(((level) << 1) | (flags))
#define GV_RW		(GV_A_SET | GV_A_EDIT)
#define GV_RO		0

/* value status code, sent as code << 5 (EnumShowStatus = status >> 5) */
enum { GV_OK, GV_OUT_OF_SPEC, GV_NO_MEDIA, GV_FAIL };

/* parameter status byte: bit 7 = edit mode active */
#define GV_PS_EDIT	0x80

/* parameters 0..2 of every node */
enum { GV_PRM_NODE, GV_PRM_VAL_COUNT, GV_PRM_PRM_COUNT };

/* value profile; value 0 is the device: unit = device name (5 chars), name = module name,
 * base = device help code, help = module help code, dp = device node mask (0: own node) */
typedef struct {
	const char *name;
	const char *unit;
	uint8_t access, format;
	uint8_t src_node, src_val;	/* src_node 0xFF: the node itself */
	uint8_t dp;
	int16_t base;
	uint16_t range;
	uint16_t help;
	int8_t unit_prm;		/* >= 0: unit is the text of this list parameter */
	int8_t src_prm;			/* >= 0: source value number is this parameter's data */
} gv_value;

/* parameter profile; list != NULL makes a text list (borders 0..count-1) */
typedef struct {
	const char *name;
	const char *unit;
	uint8_t val, access;
	uint16_t lower, upper, dflt;
	uint8_t dp;
	int16_t base;
	uint16_t range;
	uint16_t help;
	const char *const *list;
	int8_t unit_prm;
} gv_param;

typedef struct gv_node gv_node;

/* live value of a parameter for REQ_RST_DFLT ("select source"), C# MyCallback */
typedef int (*gv_live_fn)(int node, int prm);

struct gv_node {
	uint8_t num;			/* node number 0..7 */
	uint8_t nval, nprm;
	const gv_value *val;
	const gv_param *prm;
	uint16_t *mag;			/* value table: magnitude and status code */
	uint8_t *status;
	uint16_t *data;			/* parameter table: data, edit buffer, edit flag */
	uint16_t *edit;
	uint8_t *editing;
	/* DATA_SET of value v: fills marker [5..7], data type [18] and data [19..], returns data length */
	int (*dataset)(gv_node *n, uint8_t v, uint8_t *fr);
	/* called after a parameter changed by SET_PRM or a reset */
	void (*changed)(gv_node *n, uint8_t p);
};

void gv_init(gv_node *n);
void gv_init_edit(gv_node *n);
int gv_is_list(const gv_param *p);
uint16_t gv_upper(const gv_param *p);
uint8_t gv_src_val(const gv_node *n, uint8_t v);
int gv_answer(gv_node *n, const uint8_t *req, uint8_t *resp, gv_live_fn live);
void gv_value_frame(gv_node *n, uint8_t v, uint8_t dest, uint8_t *fr);

void gv_plain(const uint8_t *in, uint8_t *out);
void gv_finish(uint8_t *fr);
int gv_stuff(const uint8_t *fr, uint8_t *out);

/* receiver of stuffed frames, one byte at a time */
typedef struct {
	uint8_t fr[GV_FRAME];
	int pos;
	int dup;
} gv_rx;
int gv_rx_byte(gv_rx *rx, uint8_t b);

#endif
