/* nodes.c: galviren-nodes, stands in for the bus nodes (a device on the PC's serial port):
 * owns the device end of a serial pair and answers as node 1 (coating gauge) and node 2 (rectifier).
 *
 * usage: galviren-nodes [-p pc-node] [-v] TTY
 *   TTY      device end of the pair, e.g. made by socat pty,raw,echo=0,link=COM3 pty,raw,echo=0,link=TTY
 *   -p N     node number of the PC node (default 0): node 2 asks it for its source value
 *   -v       log every frame to stderr
 *
 * Node 1 "Gauge" / "Coating gauge": values 1 Coating thickness (um), 2 Bath temperature (degC),
 *   3 Layer profile (um, data set: answers REQ_DATA_SET with DATA_SET frames).
 * Node 2 "Power" / "Rectifier": values 1 Output current (A, source: the PC node's value 2, the
 *   simulated value it broadcasts; node 2 also asks for it with REQ_VAL every second while
 *   the PC talks on the bus),
 *   2 Bath voltage (V).
 * Parameters 0..2 (node number, value count, parameter count) as on every node, then numbers
 * and text lists at the levels Monitoring, Adjust, Setup, Calibration and Factory (tables below);
 * the gauge's parameter 6 is its serial number, which mdiMPI asks for the diagram.
 * Requests to node numbers not served here get no answer.
 */
#include <errno.h>
#include <fcntl.h>
#include <math.h>
#include <poll.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <termios.h>
#include <time.h>
#include <unistd.h>
#include "gvnode.h"

#define PI		3.14159265358979
#define SRC_TIMEOUT	5.0		/* s without the source value: status no media */

static int verbose;
static int fd;

/* ---- node 1: coating gauge ---- */

enum { G_DEVICE, G_THICKNESS, G_TEMP, G_PROFILE, G_NVAL };
enum {
	G_P_NODE, G_P_VALS, G_P_PRMS, G_P_TH_MIN, G_P_TH_MAX, G_P_FILTER, G_P_SERIAL, G_P_SENSOR,
	G_P_POINTS, G_P_MARKER, G_P_TEMP_ALARM, G_P_HOURS, G_NPRM
};

static const char *const l_filter[] = { "Off", "Slow", "Medium", "Fast", NULL };
static const char *const l_sensor[] = { "Pt100", "Pt1000", "NTC", NULL };
static const char *const l_marker[] = { "Off", "Peak", NULL };

static const gv_value g_val[G_NVAL] = {
	/* name, unit, access, format, source node, source value, dp, base, range, help, unit prm, source prm */
	{ "Coating gauge", "Gauge", GV_ACC(GV_MONITORING, 0), 0, 0xFF, 0, 0, 1000, 0, 1001, -1, -1 },
	{ "Coating thickness", "um", GV_ACC(GV_MONITORING, 0), 0, 0xFF, G_THICKNESS, 1, 0, 0, 1002, -1, -1 },
	{ "Bath temperature", "\xB0" "C", GV_ACC(GV_MONITORING, 0), 0, 0xFF, G_TEMP, 1, 0, 0, 1003, -1, -1 },
	{ "Layer profile", "um", GV_ACC(GV_ADJUST, 0), GV_F_DATASET, 0xFF, G_THICKNESS, 1, 0, 0, 1004, -1, -1 },
};

static const gv_param g_prm[G_NPRM] = {
	/* name, unit, value, access, lower, upper, default, dp, base, range, help, list, unit prm */
	{ "Node number", "", 0, GV_ACC(GV_FACTORY, GV_RO), 0, 7, 1, 0, 0, 0, 1010, NULL, -1 },
	{ "Value count", "", 0, GV_ACC(GV_FACTORY, GV_RO), 0, 255, 0, 0, 0, 0, 1011, NULL, -1 },
	{ "Parameter count", "", 0, GV_ACC(GV_FACTORY, GV_RO), 0, 255, 0, 0, 0, 0, 1012, NULL, -1 },
	{ "Thickness min", "um", G_THICKNESS, GV_ACC(GV_ADJUST, GV_RW | GV_A_PUSH), 0, 1000, 150, 1, 0, 0, 1013, NULL, -1 },
	{ "Thickness max", "um", G_THICKNESS, GV_ACC(GV_ADJUST, GV_RW | GV_A_PUSH), 0, 1000, 350, 1, 0, 0, 1014, NULL, -1 },
	{ "Filter", "", G_THICKNESS, GV_ACC(GV_SETUP, GV_RW), 0, 0, 2, 0, 0, 0, 1015, l_filter, -1 },
	{ "Serial number", "", 0, GV_ACC(GV_FACTORY, GV_RO), 0, 65535, 1001, 0, 0, 0, 1020, NULL, -1 },
	{ "Temp. sensor", "", G_TEMP, GV_ACC(GV_CALIBRATION, GV_RW), 0, 0, 0, 0, 0, 0, 1017, l_sensor, -1 },
	{ "Profile points", "", G_PROFILE, GV_ACC(GV_SETUP, GV_RW), 10, 200, 100, 0, 0, 0, 1018, NULL, -1 },
	{ "Profile marker", "", G_PROFILE, GV_ACC(GV_SETUP, GV_RW), 0, 0, 1, 0, 0, 0, 1019, l_marker, -1 },
	{ "Temp. alarm", "\xB0" "C", G_TEMP, GV_ACC(GV_CALIBRATION, GV_RW | GV_A_PUSH), 0, 1000, 640, 1, 0, 0, 1016, NULL, -1 },
	{ "Operating time", "h", 0, GV_ACC(GV_MONITORING, GV_RO), 0, 65535, 0, 1, 0, 0, 1021, NULL, -1 },
};

static uint16_t g_mag[G_NVAL], g_data[G_NPRM], g_edit[G_NPRM];
static uint8_t g_status[G_NVAL], g_editing[G_NPRM];

static int g_profile(gv_node *n, uint8_t v, uint8_t *fr);

static gv_node gauge = {
	1, G_NVAL, G_NPRM, g_val, g_prm, g_mag, g_status, g_data, g_edit, g_editing, g_profile, NULL
};

/* ---- node 2: rectifier ---- */

enum { R_DEVICE, R_CURRENT, R_VOLTAGE, R_NVAL };
enum {
	R_P_NODE, R_P_VALS, R_P_PRMS, R_P_LIMIT, R_P_POLARITY, R_P_RAMP, R_P_VOLT_MAX, R_P_MODE,
	R_P_MANUAL, R_P_SERIAL, R_P_CHARGE, R_NPRM
};
enum { MODE_MANUAL, MODE_REMOTE };

static const char *const l_polarity[] = { "Normal", "Reverse", NULL };
static const char *const l_mode[] = { "Manual", "Remote", NULL };

/* the source node of the current is set to the PC node at the start */
static gv_value r_val[R_NVAL] = {
	{ "Rectifier", "Power", GV_ACC(GV_MONITORING, 0), 0, 0xFF, 0, 0, 2000, 0, 2001, -1, -1 },
	{ "Output current", "A", GV_ACC(GV_MONITORING, 0), 0, 0, 2, 2, 0, 0, 2002, -1, -1 },
	{ "Bath voltage", "V", GV_ACC(GV_MONITORING, 0), 0, 0xFF, R_VOLTAGE, 1, 0, 0, 2003, -1, -1 },
};

static const gv_param r_prm[R_NPRM] = {
	{ "Node number", "", 0, GV_ACC(GV_FACTORY, GV_RO), 0, 7, 2, 0, 0, 0, 2010, NULL, -1 },
	{ "Value count", "", 0, GV_ACC(GV_FACTORY, GV_RO), 0, 255, 0, 0, 0, 0, 2011, NULL, -1 },
	{ "Parameter count", "", 0, GV_ACC(GV_FACTORY, GV_RO), 0, 255, 0, 0, 0, 0, 2012, NULL, -1 },
	{ "Current limit", "A", R_CURRENT, GV_ACC(GV_ADJUST, GV_RW), 0, 1000, 500, 1, 0, 0, 2013, NULL, -1 },
	{ "Polarity", "", R_CURRENT, GV_ACC(GV_SETUP, GV_RW), 0, 0, 0, 0, 0, 0, 2014, l_polarity, -1 },
	{ "Ramp time", "s", R_CURRENT, GV_ACC(GV_SETUP, GV_RW), 0, 600, 20, 1, 0, 0, 2015, NULL, -1 },
	{ "Voltage max", "V", R_VOLTAGE, GV_ACC(GV_CALIBRATION, GV_RW | GV_A_PUSH), 0, 500, 120, 1, 0, 0, 2016, NULL, -1 },
	{ "Operating mode", "", 0, GV_ACC(GV_FACTORY, GV_RW), 0, 0, MODE_REMOTE, 0, 0, 0, 2017, l_mode, -1 },
	{ "Manual current", "A", R_CURRENT, GV_ACC(GV_ADJUST, GV_RW), 0, 1000, 100, 1, 0, 0, 2018, NULL, -1 },
	{ "Serial number", "", 0, GV_ACC(GV_FACTORY, GV_RO), 0, 65535, 2002, 0, 0, 0, 2019, NULL, -1 },
	{ "Charge", "Ah", R_CURRENT, GV_ACC(GV_MONITORING, GV_RO), 0, 65535, 0, 1, 0, 0, 2020, NULL, -1 },
};

static uint16_t r_mag[R_NVAL], r_data[R_NPRM], r_edit[R_NPRM];
static uint8_t r_status[R_NVAL], r_editing[R_NPRM];

static gv_node rectifier = {
	2, R_NVAL, R_NPRM, r_val, r_prm, r_mag, r_status, r_data, r_edit, r_editing, NULL, NULL
};

static gv_node *nodes[] = { &gauge, &rectifier };
#define NNODES	(int)(sizeof nodes / sizeof nodes[0])

/* source of the rectifier's current: the PC node's value */
static uint16_t src_mag;
static uint8_t src_status = GV_NO_MEDIA;
static double src_time = -SRC_TIMEOUT;

static double now(void)
{
	struct timespec ts;

	clock_gettime(CLOCK_MONOTONIC, &ts);
	return (double)ts.tv_sec + (double)ts.tv_nsec / 1e9;
}

static const char *cmd_name(uint8_t cmd)
{
	switch (cmd) {
	case GV_DATA_VAL: return "DATA_VAL";
	case GV_DATA_VAL_PFL: return "DATA_VAL_PFL";
	case GV_DATA_PRM: return "DATA_PRM";
	case GV_DATA_PRM_PFL: return "DATA_PRM_PFL";
	case GV_DATA_SET: return "DATA_SET";
	case GV_DATA_RST_DFLT: return "DATA_RST_DFLT";
	case GV_SET_VAL_PFL: return "SET_VAL_PFL";
	case GV_SET_PRM: return "SET_PRM";
	case GV_SET_RST_DFLT: return "SET_RST_DFLT";
	case GV_REQ_VAL: return "REQ_VAL";
	case GV_REQ_VAL_PFL: return "REQ_VAL_PFL";
	case GV_REQ_PRM: return "REQ_PRM";
	case GV_REQ_PRM_PFL: return "REQ_PRM_PFL";
	case GV_REQ_DATA_SET: return "REQ_DATA_SET";
	case GV_REQ_RST_DFLT: return "REQ_RST_DFLT";
	case GV_EDIT_PRM: return "EDIT_PRM";
	case GV_EDIT_RST_DFLT: return "EDIT_RST_DFLT";
	}
	return "?";
}

static void trace(const char *dir, const uint8_t *fr)
{
	if (verbose)
		fprintf(stderr, "galviren-nodes: %s %-13s from node %u to mask 0x%02X, [4] = %u, N = %u\n",
			dir, cmd_name(fr[3] & GV_CMD), fr[3] & GV_NODE, fr[1], fr[4], fr[2]);
}

/* sends a frame in plain form */
static void send_frame(uint8_t *fr)
{
	uint8_t out[2 * GV_FRAME];
	int len, off = 0;
	ssize_t w;

	trace("->", fr);
	gv_finish(fr);
	len = gv_stuff(fr, out);
	while (off < len) {
		w = write(fd, out + off, (size_t)(len - off));
		if (w < 0 && errno != EINTR)
			return;			/* nobody reads the other end: the frame is lost */
		if (w > 0)
			off += (int)w;
	}
}

static void on_frame(const uint8_t *fr, uint8_t pc)
{
	uint8_t resp[GV_FRAME], cmd = fr[3] & GV_CMD;
	int i;

	trace("<-", fr);
	if (cmd == GV_DATA_VAL) {
		if ((fr[3] & GV_NODE) == pc && (fr[1] & (1u << rectifier.num)) && fr[4] == r_val[R_CURRENT].src_val) {
			src_mag = (uint16_t)(fr[5] << 8 | fr[6]);
			src_status = fr[7] >> 5;
			src_time = now();
		}
		return;
	}
	if (!(cmd & 0xC0))
		return;				/* other replies are not for us */
	for (i = 0; i < NNODES; i++)
		if ((fr[1] & (1u << nodes[i]->num)) && gv_answer(nodes[i], fr, resp, NULL))
			send_frame(resp);
}

/* the rectifier asks the PC node for its source value */
static void ask_source(uint8_t pc)
{
	uint8_t fr[GV_FRAME];

	memset(fr, 0, sizeof fr);
	fr[1] = (uint8_t)(1u << pc);
	fr[2] = 1;
	fr[3] = (uint8_t)(GV_REQ_VAL | rectifier.num);
	fr[4] = r_val[R_CURRENT].src_val;
	send_frame(fr);
}

/* ---- the process ---- */

static double clampd(double v, double lo, double hi)
{
	return v < lo ? lo : v > hi ? hi : v;
}

static double noise(double amp)
{
	return amp * (2.0 * rand() / RAND_MAX - 1.0);
}

/* layer profile: a bump that wanders along the strip, its height after the thickness */
static int g_profile(gv_node *n, uint8_t v, uint8_t *fr)
{
	int i, cnt = n->data[G_P_POINTS], peak = 0;
	double t = now(), c = cnt * (0.5 + 0.3 * sin(2 * PI * t / 45)), w = cnt / 6.0;
	double h = n->mag[G_THICKNESS] / 400.0;

	(void)v;
	for (i = 0; i < cnt && i < 240; i++) {
		double y = 30 + 180 * h * exp(-((i - c) / w) * ((i - c) / w)) + noise(4);

		fr[19 + i] = (uint8_t)clampd(y, 0, 255);
		if (fr[19 + i] > fr[19 + peak])
			peak = i;
	}
	fr[5] = (uint8_t)(peak >> 8);
	fr[6] = (uint8_t)peak;
	fr[7] = n->data[G_P_MARKER] ? 0x01 | 2 << 1 : 0;	/* active vertical marker 0 at the peak */
	fr[18] = 0;						/* data type: bytes */
	return cnt < 240 ? cnt : 240;
}

static void simulate(double t, double dt)
{
	static const double alpha[] = { 1.0, 0.05, 0.2, 0.5 };
	static double thickness = 250, current, charge;
	double target, step, volt, temp;
	uint16_t *gd = gauge.data, *rd = rectifier.data;

	/* node 1 */
	target = 250 + 120 * sin(2 * PI * t / 60) + noise(8);
	thickness += alpha[gd[G_P_FILTER] & 3] * (target - thickness);
	g_mag[G_THICKNESS] = (uint16_t)clampd(thickness, 0, 65535);
	g_status[G_THICKNESS] = (g_mag[G_THICKNESS] < gd[G_P_TH_MIN] || g_mag[G_THICKNESS] > gd[G_P_TH_MAX])
		? GV_OUT_OF_SPEC : GV_OK;
	temp = 600 + 50 * sin(2 * PI * t / 120) + noise(2) + (gd[G_P_SENSOR] == 2 ? 8 : 0);
	g_mag[G_TEMP] = (uint16_t)clampd(temp, 0, 65535);
	g_status[G_TEMP] = g_mag[G_TEMP] > gd[G_P_TEMP_ALARM] ? GV_OUT_OF_SPEC : GV_OK;
	g_mag[G_PROFILE] = g_mag[G_THICKNESS];
	g_status[G_PROFILE] = g_status[G_THICKNESS];
	gd[G_P_HOURS] = (uint16_t)(t / 360);

	/* node 2: current in 0.01 A, limit and manual current in 0.1 A, ramp time in 0.1 s */
	if (rd[R_P_MODE] == MODE_MANUAL)
		target = rd[R_P_MANUAL] * 10.0;
	else
		target = src_mag / 65535.0 * rd[R_P_LIMIT] * 10.0;
	target = clampd(target, 0, rd[R_P_LIMIT] * 10.0);
	step = rd[R_P_RAMP] ? rd[R_P_LIMIT] * 10.0 * dt / (rd[R_P_RAMP] / 10.0) : 1e9;
	current += clampd(target - current, -step, step);
	r_mag[R_CURRENT] = (uint16_t)clampd(current, 0, 65535);
	if (rd[R_P_MODE] == MODE_MANUAL)
		r_status[R_CURRENT] = GV_OK;
	else
		r_status[R_CURRENT] = t - src_time > SRC_TIMEOUT ? GV_NO_MEDIA : src_status;
	volt = 20 + current / 60 + 3 * sin(2 * PI * t / 7) + noise(1);
	r_mag[R_VOLTAGE] = (uint16_t)clampd(volt, 0, 65535);
	r_status[R_VOLTAGE] = r_mag[R_VOLTAGE] > rd[R_P_VOLT_MAX] ? GV_OUT_OF_SPEC : GV_OK;
	charge += current / 100.0 * dt / 3600.0;
	rd[R_P_CHARGE] = (uint16_t)((long)(charge * 10) & 0xFFFF);
}

static int open_tty(const char *path)
{
	struct termios tio;
	int f = open(path, O_RDWR | O_NOCTTY | O_NONBLOCK);

	if (f < 0)
		return -1;
	if (tcgetattr(f, &tio) == 0) {
		cfmakeraw(&tio);
		cfsetispeed(&tio, B19200);
		cfsetospeed(&tio, B19200);
		tio.c_cflag |= PARENB | CLOCAL | CREAD;
		tio.c_cflag &= ~(tcflag_t)(PARODD | CSTOPB);
		tcsetattr(f, TCSANOW, &tio);
	}
	return f;
}

int main(int argc, char **argv)
{
	gv_rx rx;
	uint8_t buf[256], pc = 0;
	double start, last, asked = 0, heard = 0;
	int opt, i;

	while ((opt = getopt(argc, argv, "p:v")) != -1) {
		if (opt == 'p')
			pc = (uint8_t)(atoi(optarg) & 7);
		else if (opt == 'v')
			verbose = 1;
		else
			break;
	}
	if (optind != argc - 1 || pc == gauge.num || pc == rectifier.num) {
		fprintf(stderr, "usage: %s [-p pc-node (not 1 or 2)] [-v] TTY\n", argv[0]);
		return 2;
	}
	fd = open_tty(argv[optind]);
	if (fd < 0) {
		fprintf(stderr, "galviren-nodes: %s: %s\n", argv[optind], strerror(errno));
		return 1;
	}
	r_val[R_CURRENT].src_node = pc;
	for (i = 0; i < NNODES; i++)
		gv_init(nodes[i]);
	memset(&rx, 0, sizeof rx);
	srand((unsigned)time(NULL));
	start = last = now();
	fprintf(stderr, "galviren-nodes: nodes 1 and 2 on %s, PC node %u\n", argv[optind], pc);

	for (;;) {
		struct pollfd p = { fd, POLLIN, 0 };
		int r = poll(&p, 1, 50);
		double t = now();

		if (r > 0 && (p.revents & POLLIN)) {
			ssize_t n = read(fd, buf, sizeof buf);

			for (i = 0; i < n; i++)
				if (gv_rx_byte(&rx, buf[i]))
					on_frame(rx.fr, pc);
			heard = t;
		} else if (r > 0 && (p.revents & (POLLHUP | POLLERR))) {
			fprintf(stderr, "galviren-nodes: %s closed\n", argv[optind]);
			return 0;
		}
		if (rx.pos && t - heard > 0.2)
			rx.pos = rx.dup = 0;	/* a pause ends a broken frame */
		if (t - last >= 0.1) {
			simulate(t - start, t - last);
			last = t;
		}
		/* asked only while the PC talks, so that no questions pile up before it starts */
		if (t - asked >= 1.0 && t - heard < SRC_TIMEOUT && rectifier.data[R_P_MODE] == MODE_REMOTE) {
			ask_source(pc);
			asked = t;
		}
	}
}
