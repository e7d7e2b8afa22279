/* Stand-in for the two Windows kernel32 INI functions RalraVel's IniFile (Protocol.cs) calls through
 * DllImport("kernel32"): GetPrivateProfileStringW and WritePrivateProfileStringW. Built as
 * libkernel32.so beside the program. Strings are 16-bit (UTF-16, as .NET marshals CharSet.Unicode
 * and as wchar_t is on Windows); file names are converted to UTF-8 for the Linux file system.
 * Semantics kept from Windows: a file starting with the UTF-16LE BOM is read and written as UTF-16LE
 * (else as 8-bit text), section and key names match case-insensitively, blanks around names and
 * values are ignored, a missing key gives the default, a new key goes at the end of its section, a
 * new section at the end of the file, a NULL value deletes the key and a NULL key the section.
 * Lines end in CRLF. Calls are serialized by one lock. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>

typedef uint16_t WCH;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

typedef struct { WCH *s; size_t n; } Line;
typedef struct { Line *v; size_t n, cap; int unicode; } Doc;

static size_t wlen(const WCH *s) { size_t n = 0; while (s[n]) n++; return n; }
static WCH fold(WCH c) { return (c >= 'a' && c <= 'z') ? (WCH)(c - 32) : c; }
static int isblank16(WCH c) { return c == ' ' || c == '\t'; }

/* UTF-16 file name -> UTF-8 */
static char *path8(const WCH *w) {
    size_t n = wlen(w), o = 0;
    char *p = malloc(n * 3 + 1);
    for (size_t i = 0; i < n; i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) { c = 0x10000 + ((c - 0xD800) << 10) + (w[i + 1] - 0xDC00); i++; }
        if (c < 0x80) p[o++] = (char)c;
        else if (c < 0x800) { p[o++] = 0xC0 | (c >> 6); p[o++] = 0x80 | (c & 63); }
        else if (c < 0x10000) { p[o++] = 0xE0 | (c >> 12); p[o++] = 0x80 | ((c >> 6) & 63); p[o++] = 0x80 | (c & 63); }
        else { p[o++] = 0xF0 | (c >> 18); p[o++] = 0x80 | ((c >> 12) & 63); p[o++] = 0x80 | ((c >> 6) & 63); p[o++] = 0x80 | (c & 63); }
    }
    p[o] = 0;
    return p;
}

static void add(Doc *d, size_t at, const WCH *s, size_t n) {
    if (d->n == d->cap) { d->cap = d->cap ? d->cap * 2 : 16; d->v = realloc(d->v, d->cap * sizeof(Line)); }
    memmove(d->v + at + 1, d->v + at, (d->n - at) * sizeof(Line));
    d->v[at].s = malloc((n + 1) * sizeof(WCH));
    memcpy(d->v[at].s, s, n * sizeof(WCH));
    d->v[at].n = n;
    d->n++;
}

static void drop(Doc *d, size_t at) {
    free(d->v[at].s);
    memmove(d->v + at, d->v + at + 1, (d->n - at - 1) * sizeof(Line));
    d->n--;
}

static void freedoc(Doc *d) { for (size_t i = 0; i < d->n; i++) free(d->v[i].s); free(d->v); }

/* Reads the file into lines; a missing file is an empty (Unicode) document. */
static void load(Doc *d, const char *file) {
    memset(d, 0, sizeof *d);
    d->unicode = 1;
    FILE *f = fopen(file, "rb");
    if (!f) return;
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    if (size < 0) size = 0;
    fseek(f, 0, SEEK_SET);
    unsigned char *b = malloc(size > 0 ? size : 1);
    size = (long)fread(b, 1, size > 0 ? size : 0, f);
    fclose(f);
    size_t n = 0;
    WCH *t;
    if (size >= 2 && b[0] == 0xFF && b[1] == 0xFE) {
        n = (size - 2) / 2;
        t = malloc((n + 1) * sizeof(WCH));
        for (size_t i = 0; i < n; i++) t[i] = (WCH)(b[2 + 2 * i] | (b[3 + 2 * i] << 8));
    } else {
        d->unicode = size == 0;
        n = size;
        t = malloc((n + 1) * sizeof(WCH));
        for (size_t i = 0; i < n; i++) t[i] = b[i];
    }
    free(b);
    size_t start = 0;
    for (size_t i = 0; i <= n; i++) {
        if (i == n || t[i] == '\n') {
            size_t e = i;
            if (e > start && t[e - 1] == '\r') e--;
            if (i < n || e > start) add(d, d->n, t + start, e - start);
            start = i + 1;
        }
    }
    free(t);
}

static int save(Doc *d, const char *file) {
    FILE *f = fopen(file, "wb");
    if (!f) return 0;
    if (d->unicode) fputc(0xFF, f), fputc(0xFE, f);
    for (size_t i = 0; i < d->n; i++) {
        for (size_t k = 0; k <= d->v[i].n + 1; k++) {
            WCH c = k < d->v[i].n ? d->v[i].s[k] : (k == d->v[i].n ? '\r' : '\n');
            if (d->unicode) { fputc(c & 0xFF, f); fputc(c >> 8, f); }
            else fputc(c < 256 ? c : '?', f);
        }
    }
    return fclose(f) == 0;
}

static void trim(const WCH **s, size_t *n) {
    while (*n && isblank16(**s)) (*s)++, (*n)--;
    while (*n && isblank16((*s)[*n - 1])) (*n)--;
}

static int same(const WCH *a, size_t an, const WCH *b) {
    size_t bn = wlen(b);
    trim(&b, &bn);
    if (an != bn) return 0;
    for (size_t i = 0; i < an; i++) if (fold(a[i]) != fold(b[i])) return 0;
    return 1;
}

/* If the line is "[name]", gives the name. */
static int section_name(const Line *l, const WCH **name, size_t *n) {
    const WCH *s = l->s; size_t len = l->n;
    trim(&s, &len);
    if (len < 2 || s[0] != '[') return 0;
    size_t e = 1;
    while (e < len && s[e] != ']') e++;
    if (e == len) return 0;
    *name = s + 1; *n = e - 1;
    trim(name, n);
    return 1;
}

/* Index of the section's header line, or -1. */
static long find_section(Doc *d, const WCH *section) {
    for (size_t i = 0; i < d->n; i++) {
        const WCH *nm; size_t nn;
        if (section_name(&d->v[i], &nm, &nn) && same(nm, nn, section)) return (long)i;
    }
    return -1;
}

/* Index of the key's line within the section starting after line sec, or -1; *end = index after the
 * section's last non-blank line. */
static long find_key(Doc *d, long sec, const WCH *key, size_t *end, const WCH **val, size_t *vn, const WCH **name, size_t *namelen) {
    long found = -1;
    *end = sec + 1;
    for (size_t i = sec + 1; i < d->n; i++) {
        const WCH *nm; size_t nn;
        if (section_name(&d->v[i], &nm, &nn)) break;
        const WCH *s = d->v[i].s; size_t len = d->v[i].n;
        trim(&s, &len);
        if (len == 0) continue;
        *end = i + 1;
        if (found >= 0 || s[0] == ';') continue;
        size_t eq = 0;
        while (eq < len && s[eq] != '=') eq++;
        const WCH *k = s; size_t kn = eq;
        trim(&k, &kn);
        if (same(k, kn, key)) {
            found = (long)i;
            if (name) *name = k, *namelen = kn;
            *val = eq < len ? s + eq + 1 : s + len;
            *vn = eq < len ? len - eq - 1 : 0;
            trim(val, vn);
        }
    }
    return found;
}

uint32_t GetPrivateProfileStringW(const WCH *section, const WCH *key, const WCH *def, WCH *ret, uint32_t size, const WCH *file) {
    if (!ret || size == 0) return 0;
    const WCH *val = def ? def : (const WCH *)u"";
    size_t vn = wlen(val);
    while (vn && isblank16(val[vn - 1])) vn--;
    Doc d;
    char *p = path8(file);
    pthread_mutex_lock(&lock);
    load(&d, p);
    if (section && key) {
        long sec = find_section(&d, section);
        size_t end; const WCH *v; size_t n;
        if (sec >= 0 && find_key(&d, sec, key, &end, &v, &n, NULL, NULL) >= 0) {
            if (n >= 2 && ((v[0] == '"' && v[n - 1] == '"') || (v[0] == '\'' && v[n - 1] == '\''))) v++, n -= 2;
            val = v; vn = n;
        }
    }
    if (vn > size - 1) vn = size - 1;
    memcpy(ret, val, vn * sizeof(WCH));
    ret[vn] = 0;
    freedoc(&d);
    pthread_mutex_unlock(&lock);
    free(p);
    return (uint32_t)vn;
}

int32_t WritePrivateProfileStringW(const WCH *section, const WCH *key, const WCH *value, const WCH *file) {
    if (!section || !file) return 0;
    Doc d;
    char *p = path8(file);
    pthread_mutex_lock(&lock);
    load(&d, p);
    long sec = find_section(&d, section);
    size_t end = 0, vn, kn = 0; const WCH *v, *k = key;
    long at = sec >= 0 && key ? find_key(&d, sec, key, &end, &v, &vn, &k, &kn) : -1;
    if (!key) {                                    /* delete the section */
        if (sec >= 0) {
            size_t e = sec + 1;
            const WCH *nm; size_t nn;
            while (e < d.n && !section_name(&d.v[e], &nm, &nn)) e++;
            while (e > (size_t)sec) drop(&d, --e);
        }
    } else if (!value) {                           /* delete the key */
        if (at >= 0) drop(&d, at);
    } else {
        if (at < 0) kn = wlen(key);              /* an existing key keeps its spelling */
        size_t n = wlen(value);
        WCH *line = malloc((kn + n + 2) * sizeof(WCH));
        memcpy(line, k, kn * sizeof(WCH));
        line[kn] = '=';
        memcpy(line + kn + 1, value, n * sizeof(WCH));
        if (sec < 0) {
            size_t sn = wlen(section);
            WCH *h = malloc((sn + 2) * sizeof(WCH));
            h[0] = '[';
            memcpy(h + 1, section, sn * sizeof(WCH));
            h[sn + 1] = ']';
            add(&d, d.n, h, sn + 2);
            free(h);
            add(&d, d.n, line, kn + n + 1);
        } else if (at >= 0) {
            add(&d, at, line, kn + n + 1);
            drop(&d, at + 1);
        } else {
            add(&d, end, line, kn + n + 1);
        }
        free(line);
    }
    int ok = save(&d, p);
    freedoc(&d);
    pthread_mutex_unlock(&lock);
    free(p);
    return ok;
}
