/* Replacement for MATLAB's libmat, which can't be had here: only the mat* functions Fenlefen.Matlab
   (003 NativeMethods.cs) declares, handing on to Debian's libmatio. Files are real MAT files: level 5
   for modes "w", "wL" and "u", level 5 with zlib-compressed elements for "wz", level 4 for "w4";
   "w" creates the file at once. Double matrices are written; a variable put twice is replaced. */
#include <stdlib.h>
#include <string.h>
#include <matio.h>
#include "mx.h"

struct MATFile { mat_t *mat; bool write; enum matio_compression z; };

MATFile *matOpen(const char *file, const char *mode)
{
	mat_t *mat = NULL;
	if (!file || !mode) return NULL;
	if (!strcmp(mode, "r")) mat = Mat_Open(file, MAT_ACC_RDONLY);
	else if (!strcmp(mode, "u")) mat = Mat_Open(file, MAT_ACC_RDWR);
	else if (!strcmp(mode, "w") || !strcmp(mode, "wL") || !strcmp(mode, "wz")) mat = Mat_CreateVer(file, NULL, MAT_FT_MAT5);
	else if (!strcmp(mode, "w4")) mat = Mat_CreateVer(file, NULL, MAT_FT_MAT4);
	if (!mat) return NULL;
	MATFile *f = malloc(sizeof *f);
	f->mat = mat;
	f->write = strcmp(mode, "r") != 0;
	f->z = strcmp(mode, "wz") ? MAT_COMPRESSION_NONE : MAT_COMPRESSION_ZLIB;
	return f;
}

int matClose(MATFile *f)
{
	if (!f) return 1;
	int r = !f->mat || Mat_Close(f->mat);
	free(f);
	return r != 0;
}

/* matio's delete writes a new file; it is reopened for writing, as level 4 files take no more
   variables otherwise. */
static int del(MATFile *f, const char *name)
{
	if (Mat_VarDelete(f->mat, name)) return 1;
	char *file = strdup(Mat_GetFilename(f->mat));
	Mat_Close(f->mat);
	f->mat = Mat_Open(file, MAT_ACC_RDWR);
	free(file);
	return !f->mat;
}

static int put(MATFile *f, const char *name, const mxArray *a, int global)
{
	if (!f || !f->mat || !f->write || !a || a->cls != 6 || a->cplx || !mxValidName(name)) return 1;
	size_t dims[2] = { a->m, a->n };
	matvar_t *v = Mat_VarCreate(name, MAT_C_DOUBLE, MAT_T_DOUBLE, 2, dims, (void *)a->pr, MAT_F_DONT_COPY_DATA | global);
	if (!v) return 1;
	matvar_t *old = Mat_VarReadInfo(f->mat, name);
	int r = old && del(f, name);
	Mat_VarFree(old);
	r = r || !f->mat || Mat_VarWrite(f->mat, v, f->z);
	Mat_VarFree(v);
	return r != 0;
}

int matPutVariable(MATFile *f, const char *name, const mxArray *a) { return put(f, name, a, 0); }
int matPutVariableAsGlobal(MATFile *f, const char *name, const mxArray *a) { return put(f, name, a, MAT_F_GLOBAL); }

int matDeleteVariable(MATFile *f, const char *name)
{
	if (!f || !f->mat || !f->write || !name || !*name) return 1;
	matvar_t *v = Mat_VarReadInfo(f->mat, name);
	Mat_VarFree(v);
	return !v || del(f, name);
}

mxArray *matGetVariable(MATFile *f, const char *name)
{
	if (!f || !f->mat || !name || !*name) return NULL;
	matvar_t *v = Mat_VarRead(f->mat, name);
	if (!v) return NULL;
	size_t m = v->rank > 0 ? v->dims[0] : 0, n = 1;
	for (int i = 1; i < v->rank; i++) n *= v->dims[i];
	bool dense = v->class_type == MAT_C_DOUBLE && !v->isComplex;
	mxArray *a = mxCreateDoubleMatrix(dense ? (int)m : 0, dense ? (int)n : 0, 0);
	if (a && dense && m * n > 0) memcpy(a->pr, v->data, m * n * sizeof(double));
	else if (a)
	{
		/* MATLAB's class ids follow matio's, but for logical, object and sparse (unknown here) */
		a->m = (int)m; a->n = (int)n; a->cplx = v->isComplex;
		a->cls = v->isLogical ? 3 : v->class_type == MAT_C_OBJECT ? 18 : v->class_type == MAT_C_SPARSE ? 0 : (int)v->class_type;
	}
	Mat_VarFree(v);
	return a;
}

/* Names in file order, in one block (pointer table, then the names) freed by one mxFree. */
char **matGetDir(MATFile *f, int *num)
{
	*num = -1;
	if (!f || !f->mat || Mat_Rewind(f->mat)) return NULL;
	size_t count = 0, size = 0;
	matvar_t *v;
	while ((v = Mat_VarReadNextInfo(f->mat))) { count++; size += strlen(v->name) + 1; Mat_VarFree(v); }
	char **dir = malloc(count * sizeof(char *) + size + 1), *p = (char *)(dir + count);
	Mat_Rewind(f->mat);
	for (size_t i = 0; i < count && (v = Mat_VarReadNextInfo(f->mat)); i++)
	{
		dir[i] = strcpy(p, v->name);
		p += strlen(p) + 1;
		Mat_VarFree(v);
	}
	*num = (int)count;
	return dir;
}
