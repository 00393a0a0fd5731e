/* Replacement for MATLAB's libmx, which can't be had here: only the mx* functions Fenlefen.Matlab
   (003 NativeMethods.cs) declares. Arrays are real double matrices, zeroed, column-major, header and
   data in one block; mxFree also frees the block libmat's matGetDir returns. */
#include <stdlib.h>
#include "mx.h"

mxArray *mxCreateDoubleMatrix(int m, int n, int complexity)
{
	if (m < 0 || n < 0 || complexity != 0) return NULL; /* only real matrices are made here */
	mxArray *a = calloc(1, sizeof(mxArray) + (size_t)m * (size_t)n * sizeof(double));
	if (a) { a->cls = 6; a->m = m; a->n = n; }
	return a;
}

void mxDestroyArray(mxArray *a) { free(a); }
void mxFree(void *p) { free(p); }
int mxGetClassID(const mxArray *a) { return a->cls; }
int mxGetM(const mxArray *a) { return a->m; }
int mxGetN(const mxArray *a) { return a->n; }
double *mxGetPr(const mxArray *a) { return (double *)a->pr; }
bool mxIsComplex(const mxArray *a) { return a->cplx; }
