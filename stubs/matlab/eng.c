/* Stand-in for MATLAB's engine library libeng (MATLAB itself can't be had here): the eng* functions
   Fenlefen.Matlab (003 NativeMethods.cs) declares, handing evaluation on to GNU Octave. The first
   engOpen starts one octave-cli in the current directory (Octave also searches OCTAVE_PATH); every
   handle shares it, so all see one workspace, and it ends when the last handle closes. Each command
   goes to Octave's stdin wrapped in try/eval and followed by an end marker, so errors don't end the
   session and the output is known to be complete. Matrices move through MAT files written and read
   with the libmat replacement. A NULL or closed handle makes every call fail. */
#define _GNU_SOURCE
#include <errno.h>
#include <pthread.h>
#include <signal.h>
#include <spawn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/wait.h>
#include <unistd.h>
#include "mx.h"

typedef struct Engine { struct Engine *next; char *buf; int n; bool visible; } Engine;

extern char **environ;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Engine *handles;      /* open handles */
static int sock = -1;        /* Octave's stdin, stdout and stderr; -1 when no Octave runs */
static pid_t pid;
static unsigned seq;

static Engine *find(Engine *ep)
{
	for (Engine *e = handles; e; e = e->next) if (e == ep) return e;
	return NULL;
}

static void stop(void)
{
	if (sock < 0) return;
	close(sock);  /* end of input: Octave exits */
	sock = -1;
	while (waitpid(pid, NULL, 0) < 0 && errno == EINTR) {}
}

/* Evaluates cmd in Octave and copies what it prints into out (at most n-1 chars and a NUL);
   nonzero when Octave is gone. */
static int run(const char *cmd, char *out, int n)
{
	char mark[48];
	int ml = snprintf(mark, sizeof mark, "<<libeng:%d:%u>>\n", (int)getpid(), ++seq);
	char *line = malloc(strlen(cmd) * 4 + 256), *p = line;
	p += sprintf(p, "try, eval(char([");
	for (const unsigned char *c = (const unsigned char *)cmd; *c; c++) p += sprintf(p, "%u ", *c);
	p += sprintf(p, "])); catch, disp(['error: ' lasterr()]); end; fflush(stdout); printf('%.*s\\n'); fflush(stdout);\n", ml - 1, mark);
	bool bad = false;
	for (char *q = line; !bad && q < p;)
	{
		ssize_t w = send(sock, q, p - q, MSG_NOSIGNAL);
		if (w > 0) q += w; else bad = errno != EINTR;
	}
	free(line);
	size_t got = 0, size = 4096;
	char *acc = malloc(size), *end = NULL;
	while (!bad && !(end = memmem(acc, got, mark, ml)))
	{
		if (got + 4096 > size) acc = realloc(acc, size *= 2);
		ssize_t r = read(sock, acc + got, 4096);
		if (r > 0) got += r; else bad = r == 0 || errno != EINTR;
	}
	if (!bad && out && n > 0)
	{
		size_t k = end - acc < n - 1 ? (size_t)(end - acc) : (size_t)n - 1;
		memcpy(out, acc, k);
		out[k] = 0;
	}
	free(acc);
	if (bad) stop();
	return bad;
}

static int start(void)
{
	int sv[2];
	if (socketpair(AF_UNIX, SOCK_STREAM | SOCK_CLOEXEC, 0, sv)) return 1;
	posix_spawn_file_actions_t fa;
	posix_spawnattr_t at;
	sigset_t none, all;
	sigemptyset(&none);
	sigfillset(&all);
	posix_spawn_file_actions_init(&fa);
	for (int i = 0; i < 3; i++) posix_spawn_file_actions_adddup2(&fa, sv[1], i);
	posix_spawnattr_init(&at);
	posix_spawnattr_setflags(&at, POSIX_SPAWN_SETSIGMASK | POSIX_SPAWN_SETSIGDEF);
	posix_spawnattr_setsigmask(&at, &none);
	posix_spawnattr_setsigdefault(&at, &all);
	char *argv[] = { "octave-cli", "--quiet", "--no-history", "--no-line-editing", NULL };
	int err = posix_spawnp(&pid, "octave-cli", &fa, &at, argv, environ);
	posix_spawn_file_actions_destroy(&fa);
	posix_spawnattr_destroy(&at);
	close(sv[1]);
	if (err) { close(sv[0]); return 1; }
	sock = sv[0];
	return run("more off", NULL, 0);  /* returns once Octave is ready */
}

Engine *engOpen(const char *startcmd)
{
	Engine *e = NULL;
	(void)startcmd;  /* MATLAB's start command; Octave is always started the same way */
	pthread_mutex_lock(&lock);
	if (sock >= 0 || !start())
	{
		e = calloc(1, sizeof *e);
		e->visible = true;
		e->next = handles;
		handles = e;
	}
	pthread_mutex_unlock(&lock);
	return e;
}

int engClose(Engine *ep)
{
	pthread_mutex_lock(&lock);
	Engine **pp = &handles;
	while (*pp && *pp != ep) pp = &(*pp)->next;
	int r = !ep || !*pp;
	if (!r) { *pp = ep->next; free(ep); }
	if (!handles) stop();
	pthread_mutex_unlock(&lock);
	return r;
}

int engOutputBuffer(Engine *ep, char *p, int n)
{
	pthread_mutex_lock(&lock);
	int r = !find(ep);
	if (!r) { ep->buf = p; ep->n = p ? n : 0; }
	pthread_mutex_unlock(&lock);
	return r;
}

int engEvalString(Engine *ep, const char *str)
{
	pthread_mutex_lock(&lock);
	int r = !find(ep) || !str || sock < 0 || run(str, ep->buf, ep->n);
	pthread_mutex_unlock(&lock);
	return r;
}

int engGetVisible(Engine *ep, bool *v)
{
	pthread_mutex_lock(&lock);
	int r = !find(ep) || !v;
	if (!r) *v = ep->visible;
	pthread_mutex_unlock(&lock);
	return r;
}

int engSetVisible(Engine *ep, bool v)
{
	pthread_mutex_lock(&lock);
	int r = !find(ep);
	if (!r) ep->visible = v;
	pthread_mutex_unlock(&lock);
	return r;
}

/* A MAT file of this process for moving one variable. */
static void tempName(char *file, size_t n)
{
	snprintf(file, n, "/tmp/libeng-%d-%u.mat", (int)getpid(), ++seq);
}

int engPutVariable(Engine *ep, const char *name, const mxArray *a)
{
	char file[64], cmd[192];
	pthread_mutex_lock(&lock);
	int r = !find(ep) || sock < 0 || !mxValidName(name) || strlen(name) > 63;
	if (!r)
	{
		tempName(file, sizeof file);
		MATFile *f = matOpen(file, "w");
		r = !f || matPutVariable(f, name, a);
		if (f) r = matClose(f) || r;
		snprintf(cmd, sizeof cmd, "load('%s', '%s')", file, name);
		r = r || run(cmd, NULL, 0);
		unlink(file);
	}
	pthread_mutex_unlock(&lock);
	return r;
}

mxArray *engGetVariable(Engine *ep, const char *name)
{
	char file[64], cmd[256];
	mxArray *a = NULL;
	pthread_mutex_lock(&lock);
	if (find(ep) && sock >= 0 && mxValidName(name) && strlen(name) <= 63)
	{
		tempName(file, sizeof file);
		snprintf(cmd, sizeof cmd, "if exist('%s', 'var') == 1, save('-v6', '%s', '%s'); end", name, file, name);
		MATFile *f = run(cmd, NULL, 0) ? NULL : matOpen(file, "r");
		if (f) { a = matGetVariable(f, name); matClose(f); }
		unlink(file);
	}
	pthread_mutex_unlock(&lock);
	return a;
}
