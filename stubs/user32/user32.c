/* Stand-in for Windows' user32 and the host application's windows: the host is the windows file named by USER32_WINDOWS. */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define WM_SETTEXT 0x000C
#define WM_GETTEXT 0x000D
#define WM_GETTEXTLENGTH 0x000E
#define WM_CLOSE 0x0010
#define GW_HWNDNEXT 2
#define GW_OWNER 4
#define MAX 512

typedef intptr_t HWND;
typedef int (*EnumProc)(HWND, void *);

typedef struct { HWND h, parent, owner; char *cls, *cap, *val; int disabled, closed; } Win;
typedef struct { char kind; HWND h; char *text; } Action;
typedef struct { HWND h; long msg, wparam; int any, nact; Action act[8]; } Reaction;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static char *loaded;
static Win wins[MAX];
static Reaction reacts[MAX];
static int nwins, nreacts;

static char *dup(const char *s)
{
    return strdup(s ? s : "");
}

/* The next word or quoted string of a line; NULL at its end or at a comment. */
static char *token(char **p, int *quoted)
{
    char *s = *p + strspn(*p, " \t\r\n"), *t;
    if (!*s || *s == '#')
        return NULL;
    *quoted = *s == '"';
    t = *quoted ? strchr(++s, '"') : s + strcspn(s, " \t\r\n");
    if (!t)
        t = s + strlen(s);
    *p = *t ? t + 1 : t;
    *t = 0;
    return s;
}

static long num(const char *s)
{
    return s ? strtol(s, NULL, strncmp(s, "0x", 2) ? 10 : 16) : 0;
}

static void load(const char *path)
{
    char line[4096], *p, *t;
    int q, i, j;
    FILE *f = fopen(path, "r");

    for (i = 0; i < nwins; i++) {
        free(wins[i].cls);
        free(wins[i].cap);
        free(wins[i].val);
    }
    for (i = 0; i < nreacts; i++)
        for (j = 0; j < reacts[i].nact; j++)
            free(reacts[i].act[j].text);
    nwins = nreacts = 0;

    while (f && fgets(line, sizeof line, f)) {
        p = line;
        if (!(t = token(&p, &q)))
            continue;
        if (!q && !strcmp(t, "on") && nreacts < MAX) {
            Reaction *r = &reacts[nreacts++];
            r->h = num(token(&p, &q));
            r->msg = num(token(&p, &q));
            t = token(&p, &q);
            r->any = t && !strcmp(t, "*");
            r->wparam = num(t);
            for (r->nact = 0; r->nact < 8 && (t = token(&p, &q)); r->nact++) {
                r->act[r->nact].kind = t[0];
                r->act[r->nact].h = num(token(&p, &q));
                r->act[r->nact].text = t[0] == 't' ? dup(token(&p, &q)) : NULL;
            }
        } else if (nwins < MAX) {
            Win *w = &wins[nwins++];
            memset(w, 0, sizeof *w);
            w->h = num(t);
            w->parent = num(token(&p, &q));
            w->owner = num(token(&p, &q));
            w->cls = dup(token(&p, &q));
            w->cap = dup(token(&p, &q));
            while ((t = token(&p, &q))) {
                if (q)
                    w->val = dup(t);
                w->disabled |= !q && !strcmp(t, "disabled");
                w->closed |= !q && !strcmp(t, "closed");
            }
        }
    }
    if (f)
        fclose(f);
}

/* Called with the lock held: reloads the table when USER32_WINDOWS names another file. */
static void sync(void)
{
    const char *path = getenv("USER32_WINDOWS");
    if (!path)
        path = "";
    if (loaded && !strcmp(loaded, path))
        return;
    free(loaded);
    loaded = dup(path);
    load(path);
}

static Win *find(HWND h)
{
    int i;
    for (i = 0; h && i < nwins; i++)
        if (wins[i].h == h)
            return &wins[i];
    return NULL;
}

/* A window is there while it and all its parents are open. */
static int alive(Win *w)
{
    return w && !w->closed && (!w->parent || alive(find(w->parent)));
}

static int descendant(Win *w, HWND parent)
{
    for (; w && w->parent; w = find(w->parent))
        if (w->parent == parent)
            return 1;
    return 0;
}

static int match(const char *wanted, const char *s)
{
    return !wanted || !strcmp(wanted, s);
}

static int copy(char *buf, int max, const char *s)
{
    int n = (int)strlen(s);
    if (!buf || max <= 0)
        return 0;
    if (n > max - 1)
        n = max - 1;
    memcpy(buf, s, n);
    buf[n] = 0;
    return n;
}

HWND FindWindowEx(HWND parent, HWND after, const char *cls, const char *cap)
{
    HWND r = 0;
    int i = 0;
    pthread_mutex_lock(&lock);
    sync();
    if (after)
        for (; i < nwins && wins[i++].h != after;)
            ;
    for (; i < nwins && !r; i++)
        if (wins[i].parent == parent && alive(&wins[i]) && match(cls, wins[i].cls) && match(cap, wins[i].cap))
            r = wins[i].h;
    pthread_mutex_unlock(&lock);
    return r;
}

HWND FindWindow(const char *cls, const char *cap)
{
    return FindWindowEx(0, 0, cls, cap);
}

/* Top-level windows for parent 0, else all descendants; the callbacks run on a copy, without the lock. */
static int enumerate(HWND parent, EnumProc proc, void *param)
{
    HWND list[MAX];
    int i, n = 0;
    pthread_mutex_lock(&lock);
    sync();
    for (i = 0; i < nwins; i++)
        if (alive(&wins[i]) && (parent ? descendant(&wins[i], parent) : !wins[i].parent))
            list[n++] = wins[i].h;
    pthread_mutex_unlock(&lock);
    for (i = 0; i < n && proc(list[i], param); i++)
        ;
    return 1;
}

int EnumWindows(EnumProc proc, void *param)
{
    return enumerate(0, proc, param);
}

int EnumChildWindows(HWND parent, EnumProc proc, void *param)
{
    return enumerate(parent, proc, param);
}

HWND GetWindow(HWND h, int cmd)
{
    HWND r = 0;
    int i;
    pthread_mutex_lock(&lock);
    sync();
    Win *w = find(h);
    if (alive(w) && cmd == GW_OWNER)
        r = w->owner;
    if (alive(w) && cmd == GW_HWNDNEXT)
        for (i = (int)(w - wins) + 1; i < nwins && !r; i++)
            if (wins[i].parent == w->parent && alive(&wins[i]))
                r = wins[i].h;
    pthread_mutex_unlock(&lock);
    return r;
}

/* Reads the caption (what 0), its length (1), the class (2) or the state (3) of a window. */
static int query(HWND h, int what, char *buf, int max)
{
    int r;
    pthread_mutex_lock(&lock);
    sync();
    Win *w = find(h);
    if (!alive(w))
        r = copy(buf, max, "");
    else if (what == 1)
        r = (int)strlen(w->cap);
    else if (what == 3)
        r = !w->disabled;
    else
        r = copy(buf, max, what ? w->cls : w->cap);
    pthread_mutex_unlock(&lock);
    return r;
}

int GetWindowText(HWND h, char *buf, int max)
{
    return query(h, 0, buf, max);
}

int GetWindowTextLength(HWND h)
{
    return query(h, 1, NULL, 0);
}

int GetClassName(HWND h, char *buf, int max)
{
    return query(h, 2, buf, max);
}

int IsWindowEnabled(HWND h)
{
    return query(h, 3, NULL, 0);
}

static void logline(const char *how, HWND h, unsigned msg, int wparam, const char *text)
{
    const char *path = getenv("USER32_LOG");
    FILE *f = path && *path ? fopen(path, "a") : NULL;
    if (!f)
        return;
    if (text)
        fprintf(f, "%s %ld %u %d %s\n", how, (long)h, msg, wparam, text);
    else
        fprintf(f, "%s %ld %u %d\n", how, (long)h, msg, wparam);
    fclose(f);
}

/* Acts on the window at once, as its process would, then runs the reactions written for the message. */
static intptr_t message(const char *how, HWND h, unsigned msg, intptr_t wparam, intptr_t lparam, int *ok)
{
    intptr_t r = 0;
    int i, j;
    pthread_mutex_lock(&lock);
    sync();
    Win *w = find(h), *a;
    *ok = alive(w);
    if (*ok) {
        logline(how, h, msg, (int)wparam, msg == WM_SETTEXT && lparam ? (char *)lparam : NULL);
        if (msg == WM_GETTEXTLENGTH)
            r = (intptr_t)strlen(w->val ? w->val : w->cap);
        if (msg == WM_GETTEXT)
            r = copy((char *)lparam, (int)wparam, w->val ? w->val : w->cap);
        if (msg == WM_SETTEXT) {
            free(w->val);
            w->val = dup((char *)lparam);
            r = 1;
        }
        if (msg == WM_CLOSE)
            w->closed = 1;
        for (i = 0; i < nreacts; i++) {
            Reaction *re = &reacts[i];
            if (re->h != h || re->msg != msg || !(re->any || re->wparam == (int)wparam))
                continue;
            for (j = 0; j < re->nact; j++) {
                if (!(a = find(re->act[j].h)))
                    continue;
                if (re->act[j].kind == 'o' || re->act[j].kind == 'c')
                    a->closed = re->act[j].kind == 'c';
                if (re->act[j].kind == 'e')
                    a->disabled = 0;
                if (re->act[j].kind == 't') {
                    free(a->cap);
                    a->cap = dup(re->act[j].text);
                }
            }
        }
    }
    pthread_mutex_unlock(&lock);
    return r;
}

intptr_t SendMessage(HWND h, unsigned msg, intptr_t wparam, intptr_t lparam)
{
    int ok;
    return message("send", h, msg, wparam, lparam, &ok);
}

int PostMessage(HWND h, unsigned msg, intptr_t wparam, intptr_t lparam)
{
    int ok;
    message("post", h, msg, wparam, lparam, &ok);
    return ok;
}
