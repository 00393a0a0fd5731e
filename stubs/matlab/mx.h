/* Shared by the replacements of MATLAB's libmx and libmat and the stand-in for its libeng in this
   folder (MATLAB can't be had here): the mxArray layout and the functions they call each other by. */
#include <ctype.h>
#include <stdbool.h>

/* A matrix of class cls (6 = double), m rows and n columns; for a real double matrix pr holds m*n
   zeroed doubles in column-major order, in the same block as the header. Other classes and
   complex arrays read from files keep their class, shape and flag but no data. */
typedef struct mxArray { int cls, m, n, cplx; double pr[]; } mxArray;
typedef struct MATFile MATFile;

mxArray *mxCreateDoubleMatrix(int m, int n, int complexity);
MATFile *matOpen(const char *file, const char *mode);
int matClose(MATFile *f);
mxArray *matGetVariable(MATFile *f, const char *name);
int matPutVariable(MATFile *f, const char *name, const mxArray *a);

/* A MATLAB variable name: a letter, then letters, digits and underscores. */
static inline bool mxValidName(const char *s)
{
	if (!s || !isalpha((unsigned char)*s)) return false;
	while (*++s) if (!isalnum((unsigned char)*s) && *s != '_') return false;
	return true;
}
