/* gvnode.c: one node of the Galviren bus, shared by the stand-in PC node library and the
 * stand-in bus nodes: answers requests from its value and parameter tables. */
#include <string.h>
#include "gvnode.h"

static void put16(uint8_t *p, unsigned v)
{
	p[0] = (uint8_t)(v >> 8);
	p[1] = (uint8_t)v;
}

static unsigned get16(const uint8_t *p)
{
	return (unsigned)p[0] << 8 | p[1];
}

/* text format byte (length + 1, short text) and the characters; returns the length */
static int put_text(uint8_t *p, const char *s)
{
	int len = s ? (int)strlen(s) : 0;

	if (len > 60)
		len = 60;
	p[0] = (uint8_t)(len ? len + 1 : 0);
	if (len)
		memcpy(p + 1, s, (size_t)len);
	return len;
}

/* unit name: 5 bytes, zero padded */
static void put_unit(uint8_t *p, const char *s)
{
	int i;

	for (i = 0; i < 5; i++)
		p[i] = (s && *s) ? (uint8_t)*s++ : 0;
}

int gv_is_list(const gv_param *p)
{
	return p->list != NULL;
}

uint16_t gv_upper(const gv_param *p)
{
	int n = 0;

	if (!p->list)
		return p->upper;
	while (p->list[n])
		n++;
	return (uint16_t)(n ? n - 1 : 0);
}

static uint16_t lower(const gv_param *p)
{
	return p->list ? 0 : p->lower;
}

static const char *unit_of(const gv_node *n, const char *unit, int prm)
{
	const gv_param *p;
	uint16_t d;

	if (prm < 0 || prm >= n->nprm || !n->prm[prm].list)
		return unit;
	p = &n->prm[prm];
	d = n->data[prm];
	return d <= gv_upper(p) ? p->list[d] : unit;
}

uint8_t gv_src_val(const gv_node *n, uint8_t v)
{
	const gv_value *pv = &n->val[v];

	if (v == 0)
		return 0;
	if (pv->src_prm >= 0 && pv->src_prm < n->nprm)
		return (uint8_t)n->data[(int)pv->src_prm];
	return pv->src_val;
}

static uint8_t src_node(const gv_node *n, uint8_t v)
{
	if (v == 0 || n->val[v].src_node == 0xFF)
		return n->num;
	return n->val[v].src_node;
}

void gv_init_edit(gv_node *n)
{
	int i;

	for (i = 0; i < n->nprm; i++) {
		n->edit[i] = n->data[i];
		n->editing[i] = 0;
	}
}

void gv_init(gv_node *n)
{
	int i;

	for (i = 0; i < n->nprm; i++)
		n->data[i] = n->prm[i].dflt;
	n->data[GV_PRM_NODE] = n->num;
	n->data[GV_PRM_VAL_COUNT] = (uint16_t)(n->nval - 1);
	n->data[GV_PRM_PRM_COUNT] = (uint16_t)(n->nprm - 1);
	for (i = 0; i < n->nval; i++) {
		n->mag[i] = 0;
		n->status[i] = GV_OK;
	}
	gv_init_edit(n);
}

/* reply head: to the requesting node, sent by this node */
static void head(const gv_node *n, const uint8_t *req, uint8_t *r, uint8_t cmd)
{
	r[1] = (uint8_t)(1u << (req[3] & GV_NODE));
	r[3] = (uint8_t)(cmd | n->num);
}

static void val_pfl(const gv_node *n, uint8_t v, uint8_t *r)
{
	const gv_value *pv = &n->val[v];

	r[4] = v;
	r[5] = pv->access;
	r[6] = pv->format;
	r[7] = src_node(n, v);
	r[8] = gv_src_val(n, v);
	r[9] = (v == 0 && pv->dp == 0) ? (uint8_t)(1u << n->num) : pv->dp;
	put16(r + 10, (uint16_t)pv->base);
	put16(r + 12, pv->range);
	put_unit(r + 14, unit_of(n, pv->unit, pv->unit_prm));
	put16(r + 19, pv->help);
	r[2] = (uint8_t)(18 + put_text(r + 21, pv->name));
}

static void val_data(const gv_node *n, uint8_t v, uint8_t *r)
{
	r[4] = v;
	put16(r + 5, n->mag[v]);
	r[7] = (uint8_t)(n->status[v] << 5);
	r[2] = 4;
}

static void prm_pfl(const gv_node *n, uint8_t p, uint8_t *r)
{
	const gv_param *pp = &n->prm[p];

	r[4] = p;
	r[5] = pp->val;
	r[6] = pp->access;
	r[7] = pp->list ? GV_F_TEXTLIST : 0;
	put16(r + 8, lower(pp));
	put16(r + 10, gv_upper(pp));
	r[12] = pp->dp;
	put16(r + 13, (uint16_t)pp->base);
	put16(r + 15, pp->range);
	put_unit(r + 17, unit_of(n, pp->unit, pp->unit_prm));
	put16(r + 22, pp->help);
	r[2] = (uint8_t)(21 + put_text(r + 24, pp->name));
}

static void prm_data(const gv_node *n, uint8_t p, uint8_t *r)
{
	const gv_param *pp = &n->prm[p];
	uint16_t d = n->editing[p] ? n->edit[p] : n->data[p];
	int len = 0;

	r[4] = p;
	put16(r + 5, d);
	put16(r + 7, d);
	r[9] = n->editing[p] ? GV_PS_EDIT : 0;
	if (pp->list && d <= gv_upper(pp))
		len = put_text(r + 10, pp->list[d]);
	r[2] = (uint8_t)(7 + len);
}

static void edit_prm(gv_node *n, uint8_t p, unsigned d)
{
	const gv_param *pp = &n->prm[p];

	if (!(pp->access & GV_A_EDIT))
		return;
	if (d < lower(pp))
		d = lower(pp);
	if (d > gv_upper(pp))
		d = gv_upper(pp);
	n->edit[p] = (uint16_t)d;
	n->editing[p] = 1;
}

/* a value outside the borders or a parameter that cannot be set is refused */
static void set_prm(gv_node *n, uint8_t p, unsigned d)
{
	const gv_param *pp = &n->prm[p];

	n->editing[p] = 0;
	if (!(pp->access & GV_A_SET) || d < lower(pp) || d > gv_upper(pp))
		return;
	n->data[p] = (uint16_t)d;
	n->edit[p] = (uint16_t)d;
	if (n->changed)
		n->changed(n, p);
}

/* master reset: every settable parameter up to the access level gets its default */
static int reset_level(gv_node *n, unsigned level)
{
	int i, cnt = 0;

	for (i = 0; i < n->nprm; i++) {
		const gv_param *pp = &n->prm[i];

		if (!(pp->access & GV_A_SET) || ((pp->access >> 1) & 7) > level)
			continue;
		n->data[i] = pp->dflt;
		n->edit[i] = pp->dflt;
		n->editing[i] = 0;
		cnt++;
		if (n->changed)
			n->changed(n, (uint8_t)i);
	}
	return cnt;
}

/* the live value of a parameter: the callback's, else the magnitude of its value */
static unsigned live_value(const gv_node *n, uint8_t p, gv_live_fn live)
{
	uint8_t v = n->prm[p].val;

	if (live)
		return (unsigned)live(n->num, p);
	if (v != 0 && v < n->nval)
		return n->mag[v];
	return n->data[p];
}

static int data_set(gv_node *n, const uint8_t *req, uint8_t v, uint8_t *r)
{
	uint8_t sn = src_node(n, v), sv = gv_src_val(n, v);
	int len;

	r[4] = v;
	put16(r + 8, n->mag[v]);
	r[10] = (uint8_t)(n->status[v] << 5);
	if (sn == n->num && sv < n->nval) {
		put16(r + 11, n->mag[sv]);
		r[13] = (uint8_t)(n->status[sv] << 5);
	}
	put16(r + 14, get16(req + 5));
	len = n->dataset(n, v, r);
	if (len > 240)
		len = 240;
	put16(r + 16, (unsigned)len);
	r[2] = (uint8_t)(15 + len);
	return 1;
}

/* answers the request req (plain form: [0] = 0, [1] = destination mask) into resp,
 * in the form the C# side completes with PcPrepareFrame; returns 0 when there is no answer */
int gv_answer(gv_node *n, const uint8_t *req, uint8_t *r, gv_live_fn live)
{
	uint8_t cmd = req[3] & GV_CMD, k = req[4];
	int cnt;

	memset(r, 0, GV_FRAME);
	switch (cmd) {
	case GV_REQ_VAL_PFL:
	case GV_REQ_VAL:
		if (k >= n->nval)
			return 0;
		head(n, req, r, cmd == GV_REQ_VAL ? GV_DATA_VAL : GV_DATA_VAL_PFL);
		if (cmd == GV_REQ_VAL)
			val_data(n, k, r);
		else
			val_pfl(n, k, r);
		return 1;
	case GV_REQ_DATA_SET:
		if (k >= n->nval || !(n->val[k].format & GV_F_DATASET) || !n->dataset)
			return 0;
		head(n, req, r, GV_DATA_SET);
		return data_set(n, req, k, r);
	case GV_REQ_PRM_PFL:
		if (k >= n->nprm)
			return 0;
		head(n, req, r, GV_DATA_PRM_PFL);
		prm_pfl(n, k, r);
		return 1;
	case GV_REQ_PRM:
	case GV_SET_PRM:
	case GV_EDIT_PRM:
	case GV_EDIT_RST_DFLT:
	case GV_REQ_RST_DFLT:
		if (k >= n->nprm)
			return 0;
		if (cmd == GV_SET_PRM)
			set_prm(n, k, get16(req + 5));
		else if (cmd == GV_EDIT_PRM)
			edit_prm(n, k, get16(req + 5));
		else if (cmd == GV_EDIT_RST_DFLT)
			edit_prm(n, k, n->prm[k].dflt);
		else if (cmd == GV_REQ_RST_DFLT && (n->prm[k].access & GV_A_PUSH))
			edit_prm(n, k, live_value(n, k, live));
		else if (cmd == GV_REQ_PRM)
			n->editing[k] = 0;	/* a plain request ends the edit mode (Undo): the stored data */
		head(n, req, r, GV_DATA_PRM);
		prm_data(n, k, r);
		return 1;
	case GV_SET_RST_DFLT:
		cnt = reset_level(n, k);
		head(n, req, r, GV_DATA_RST_DFLT);
		r[4] = k;
		r[5] = (uint8_t)cnt;
		r[2] = 2;
		return 1;
	}
	return 0;
}

/* DATA_VAL frame of the node's own value v, addressed to the node mask dest */
void gv_value_frame(gv_node *n, uint8_t v, uint8_t dest, uint8_t *fr)
{
	memset(fr, 0, GV_FRAME);
	if (v >= n->nval)
		return;
	fr[1] = dest;
	fr[3] = (uint8_t)(GV_DATA_VAL | n->num);
	val_data(n, v, fr);
}

/* copy of a frame in plain form: a prepared frame ([0] = SOF) gets its address back */
void gv_plain(const uint8_t *in, uint8_t *out)
{
	memcpy(out, in, GV_FRAME);
	if (out[0] == GV_SOF) {
		out[0] = 0;
		out[1] ^= GV_SOF;
	}
}

/* what ClassGlobalFunction.PcPrepareFrame does: SOF, address, checksum, EOF, ~address */
void gv_finish(uint8_t *fr)
{
	int i, n = fr[2];
	unsigned sum = 0;

	fr[0] = GV_SOF;
	fr[1] ^= GV_SOF;
	for (i = 1; i <= n + 3; i++)
		sum += fr[i];
	sum = (0x10000u - (sum & 0xFFFFu)) & 0xFFFFu;
	fr[n + 4] = (uint8_t)sum;
	fr[n + 5] = (uint8_t)(sum >> 8);
	fr[n + 6] = GV_EOF;
	fr[n + 7] = (uint8_t)~fr[1];
}

/* wire form of a finished frame: SOF/EOF bytes at 2..N+5 sent twice */
int gv_stuff(const uint8_t *fr, uint8_t *out)
{
	int i, len = 0, n = fr[2];

	for (i = 0; i <= n + 7; i++) {
		out[len++] = fr[i];
		if (i >= 2 && i <= n + 5 && (fr[i] == GV_SOF || fr[i] == GV_EOF))
			out[len++] = fr[i];
	}
	return len;
}

static int check(uint8_t *fr)
{
	int i, n = fr[2];
	unsigned sum = 0;

	if ((fr[n + 7] ^ fr[1]) != 0xFF || fr[n + 6] != GV_EOF)
		return 0;
	for (i = 1; i <= n + 3; i++)
		sum += fr[i];
	sum += fr[n + 4] | (unsigned)fr[n + 5] << 8;
	if ((sum & 0xFFFF) != 0)
		return 0;
	fr[0] = 0;
	fr[1] ^= GV_SOF;
	return 1;
}

/* takes one received byte; returns 1 when rx->fr holds a checked frame in plain form */
int gv_rx_byte(gv_rx *rx, uint8_t b)
{
	int i;

	if (rx->dup) {
		rx->dup = 0;
		if (b == rx->fr[rx->pos - 1])
			return 0;
		rx->pos = 0;			/* doubling missing: start again */
	}
	if (rx->pos == 0) {
		if (b == GV_SOF)
			rx->fr[rx->pos++] = b;
		return 0;
	}
	i = rx->pos;
	rx->fr[rx->pos++] = b;
	if (i < 2)
		return 0;
	if (i <= rx->fr[2] + 5 && (b == GV_SOF || b == GV_EOF))
		rx->dup = 1;
	if (i == rx->fr[2] + 7) {
		rx->pos = 0;
		rx->dup = 0;
		return check(rx->fr);
	}
	return 0;
}
