/*
 * Stand-in for MGWServicios.dll, the SDK of CONTPAQi Comercial (a host program's DLL), written from
 * its callers in TelneLin.SDKCom (001): the entry points that 001 declares and no other.
 *
 * Data: plain text files. The folder named by the environment variable MGWSERVICIOS_DATOS (else
 * the current directory) holds usuarios.txt (CUSUARIO|CCONTRASENIA) and empresas.txt
 * (CIDEMPRESA|CNOMBREEMPRESA|CRUTADATOS; a relative CRUTADATOS is taken from that folder). A
 * company folder holds one file a table: agentes, almacenes, clientes, conceptos, direcciones,
 * documentos, movimientos, productos, unidades and valoresclasif (.txt). The first line of a file
 * names its columns (the SDK's field names), each further line is a record, fields split by '|'.
 * A missing file is an empty table. Creations and edits are written back to the files.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <sys/stat.h>

/* The records 001 passes by reference, laid out as its structs (Estructuras/, Pack = 4). */
#pragma pack(push, 4)
typedef struct {
    char aCodigoCliente[31], aRazonSocial[61], aFechaAlta[24], aRFC[21], aCURP[21], aDenComercial[51], aRepLegal[51], aNombreMoneda[61];
    int aListaPreciosCliente;
    double aDescuentoMovto;
    int aBanVentaCredito;
    char aCodigoValorClasificacionCliente[6][4];
    int aTipoCliente, aEstatus;
    char aFechaBaja[24], aFechaUltimaRevision[24];
    double aLimiteCreditoCliente;
    int aDiasCreditoCliente, aBanExcederCredito;
    double aDescuentoProntoPago;
    int aDiasProntoPago;
    double aInteresMoratorio;
    int aDiaPago, aDiasRevision;
    char aMensajeria[21], aCuentaMensajeria[61];
    int aDiasEmbarqueCliente;
    char aCodigoAlmacen[31], aCodigoAgenteVenta[31], aCodigoAgenteCobro[31];
    int aRestriccionAgente;
    double aImpuesto1, aImpuesto2, aImpuesto3, aRetencionCliente1, aRetencionCliente2;
    char aCodigoValorClasificacionProveedor[6][4];
    double aLimiteCreditoProveedor;
    int aDiasCreditoProveedor, aTiempoEntrega, aDiasEmbarqueProveedor;
    double aImpuestoProveedor1, aImpuestoProveedor2, aImpuestoProveedor3, aRetencionProveedor1, aRetencionProveedor2;
    int aBanInteresMoratorio;
    char aTextoExtra1[51], aTextoExtra2[51], aTextoExtra3[51], aFechaExtra[24];
    double aImporteExtra1, aImporteExtra2, aImporteExtra3, aImporteExtra4;
} tClienteProveedor;

typedef struct {
    char cCodCteProv[31];
    int cTipoCatalogo, cTipoDireccion;
    char cNombreCalle[61], cNumeroExterior[7], cNumeroInterior[7], cColonia[61], cCodigoPostal[7];
    char cTelefono1[16], cTelefono2[16], cTelefono3[16], cTelefono4[16], cEmail[51], cDireccionWeb[51];
    char cCiudad[61], cEstado[61], cPais[61], cTextoExtra[61];
} tDireccion;

typedef struct {
    double aFolio;
    int aNumMoneda;
    double aTipoCambio, aImporte, aDescuentoDoc1, aDescuentoDoc2;
    int aSistemaOrigen;
    char aCodConcepto[31], aSerie[12], aFecha[24], aCodigoCteProv[31], aCodigoAgente[31], aReferencia[21];
    int aAfecta;
    double aGasto1, aGasto2, aGasto3;
} tDocumento;

typedef struct {
    int aConsecutivo;
    double aUnidades, aPrecio, aCosto;
    char aCodProdSer[31], aCodAlmacen[31], aReferencia[21], aCodClasificacion[31];
} tMovimiento;

typedef struct {
    int aConsecutivo;
    double aUnidades, aPrecio, aCosto;
    double aDescuento[5][2]; /* percentage, amount */
    char aCodProdSer[31], aCodAlmacen[31], aReferencia[21], aCodClasificacion[31];
} tMovimientoDesc;
#pragma pack(pop)

enum { ERR_PAQ = 1, ERR_LOGIN, ERR_SDK, ERR_EMPRESA, ERR_NOABIERTA, ERR_NOREG, ERR_FIN, ERR_CAMPO, ERR_CODIGO,
       ERR_DUPLICADO, ERR_EDICION, ERR_ESCRIBE, ERR_CONCEPTO, ERR_CTEPROV, ERR_AGENTE, ERR_PRODUCTO, ERR_ALMACEN,
       ERR_DOCUMENTO, ERR_CLASIF, ERR_FOLIO, ERR_FECHA, ERR_CARACT, NERR };

static const char *errores[NERR] = {
    "", "El sistema no es CONTPAQ I COMERCIAL", "Usuario o contraseña del SDK incorrectos",
    "El SDK no se ha iniciado", "No se pudo abrir la empresa", "No hay una empresa abierta",
    "No se encontró el registro", "No hay más registros", "El campo no existe", "El código está vacío",
    "El código ya existe", "El registro no está en edición", "No se pudo escribir la tabla",
    "El concepto no existe", "El cliente o proveedor no existe", "El agente no existe", "El producto no existe",
    "El almacén no existe", "El documento no existe", "El valor de clasificación no existe", "El folio ya existe",
    "La fecha no es válida", "El producto no maneja características"};

/* A table: its columns, its records, a cursor and the record being inserted or edited (REG). */
typedef struct {
    const char *archivo, *id, *codigo;
    int ncol, nfil, cur, modo; /* modo: 0 nothing, 1 editing the current record, 2 inserting */
    char **col, ***fil, **reg;
} Tabla;

enum { AGE, ALM, CTE, CON, DIR, DOC, MOV, PRO, UNI, VAL, EMP, USR, NTAB };
#define REG (-2)

static Tabla tab[NTAB] = {
    {"agentes.txt", "CIDAGENTE", "CCODIGOAGENTE"}, {"almacenes.txt", "CIDALMACEN", "CCODIGOALMACEN"},
    {"clientes.txt", "CIDCLIENTEPROVEEDOR", "CCODIGOCLIENTE"}, {"conceptos.txt", "CIDCONCEPTODOCUMENTO", "CCODIGOCONCEPTO"},
    {"direcciones.txt", "CIDDIRECCION"}, {"documentos.txt", "CIDDOCUMENTO"}, {"movimientos.txt", "CIDMOVIMIENTO"},
    {"productos.txt", "CIDPRODUCTO", "CCODIGOPRODUCTO"}, {"unidades.txt", "CIDUNIDAD", "CNOMBREUNIDAD"},
    {"valoresclasif.txt", "CIDVALORCLASIFICACION"}, {"empresas.txt", "CIDEMPRESA"}, {"usuarios.txt"}};

static char raiz[512], empresa[512], usuario[64], contrasenia[64];
static int iniciado;

static char *dup(const char *s) { return strcpy(malloc(strlen(s) + 1), s); }
static void copia(char *v, const char *s, int n) { if (v && n > 0) snprintf(v, n, "%s", s); }
static int fecha(const char *s) { int m, d, a; return sscanf(s, "%d/%d/%d", &m, &d, &a) == 3 ? a * 10000 + m * 100 + d : -1; }

static int col(Tabla *t, const char *c)
{
    for (int j = 0; j < t->ncol; j++)
        if (!strcmp(t->col[j], c)) return j;
    return -1;
}

static char **fila(Tabla *t, int i) { return i == REG ? t->reg : i >= 0 && i < t->nfil ? t->fil[i] : NULL; }

static const char *val(Tabla *t, int i, const char *c)
{
    char **f = fila(t, i);
    int j = col(t, c);
    return f && j >= 0 ? f[j] : "";
}

static double num(Tabla *t, int i, const char *c) { return atof(val(t, i, c)); }

/* Sets a field; a column the table lacks is added to every record. */
static void pon(Tabla *t, int i, const char *c, const char *v)
{
    int j = col(t, c);
    if (j < 0) {
        t->col = realloc(t->col, (t->ncol + 1) * sizeof *t->col);
        t->col[t->ncol] = dup(c);
        for (int k = REG; k < t->nfil; k++) {
            char ***f = k == REG ? &t->reg : &t->fil[k];
            if (k == -1 || !*f) continue;
            *f = realloc(*f, (t->ncol + 1) * sizeof **f);
            (*f)[t->ncol] = dup("");
        }
        j = t->ncol++;
    }
    free(fila(t, i)[j]);
    fila(t, i)[j] = dup(v);
}

static void ponnum(Tabla *t, int i, const char *c, double v)
{
    char s[32];
    snprintf(s, sizeof s, "%.10g", v);
    pon(t, i, c, s);
}

static int busca(Tabla *t, const char *c, const char *v)
{
    for (int i = 0; c && col(t, c) >= 0 && i < t->nfil; i++)
        if (!strcmp(val(t, i, c), v)) return i;
    return -1;
}

static int buscan(Tabla *t, const char *c, int n)
{
    char s[16];
    snprintf(s, sizeof s, "%d", n);
    return busca(t, c, s);
}

static char **parte(char *p, int n)
{
    char **f = malloc(n * sizeof *f);
    for (int j = 0; j < n; j++) {
        char *q = p ? strchr(p, '|') : NULL;
        if (q) *q = 0;
        f[j] = dup(p ? p : "");
        p = q ? q + 1 : NULL;
    }
    return f;
}

static void libera(Tabla *t)
{
    for (int i = REG; i < t->nfil; i++)
        if (fila(t, i)) {
            for (int j = 0; j < t->ncol; j++) free(fila(t, i)[j]);
            free(fila(t, i));
        }
    for (int j = 0; j < t->ncol; j++) free(t->col[j]);
    free(t->col);
    free(t->fil);
    t->col = t->reg = NULL;
    t->fil = NULL;
    t->ncol = t->nfil = t->cur = t->modo = 0;
}

static void carga(Tabla *t, const char *dir)
{
    char ruta[1024], linea[8192];
    FILE *f;
    libera(t);
    snprintf(ruta, sizeof ruta, "%s/%s", dir, t->archivo);
    if (!(f = fopen(ruta, "r"))) return;
    while (fgets(linea, sizeof linea, f)) {
        linea[strcspn(linea, "\r\n")] = 0;
        if (!*linea) continue;
        if (!t->col) {
            t->ncol = 1;
            for (char *p = linea; *p; p++) t->ncol += *p == '|';
            t->col = parte(linea, t->ncol);
            continue;
        }
        t->fil = realloc(t->fil, (t->nfil + 1) * sizeof *t->fil);
        t->fil[t->nfil++] = parte(linea, t->ncol);
    }
    fclose(f);
}

static int escribe(Tabla *t)
{
    char ruta[1024];
    FILE *f;
    snprintf(ruta, sizeof ruta, "%s/%s", empresa, t->archivo);
    if (!(f = fopen(ruta, "w"))) return ERR_ESCRIBE;
    for (int i = -1; i < t->nfil; i++)
        for (int j = 0; j < t->ncol; j++)
            fprintf(f, "%s%c", i < 0 ? t->col[j] : t->fil[i][j], j + 1 < t->ncol ? '|' : '\n');
    return fclose(f) ? ERR_ESCRIBE : 0;
}

/* Cursor moves and reads. */
static int posiciona(int T, int i)
{
    if (!*empresa) return ERR_NOABIERTA;
    if (i < 0) return ERR_NOREG;
    tab[T].cur = i;
    return 0;
}

static int buscaid(int T, int id) { return posiciona(T, buscan(&tab[T], tab[T].id, id)); }
static int buscacod(int T, const char *c) { return posiciona(T, busca(&tab[T], tab[T].codigo, c)); }

static int primero(int T)
{
    if (!*empresa) return ERR_NOABIERTA;
    tab[T].cur = 0;
    return tab[T].nfil ? 0 : ERR_FIN;
}

static int siguiente(int T)
{
    if (!*empresa) return ERR_NOABIERTA;
    if (tab[T].cur < tab[T].nfil) tab[T].cur++;
    return tab[T].cur < tab[T].nfil ? 0 : ERR_FIN;
}

static int fin(int T) { return tab[T].cur >= tab[T].nfil; }

/* Copies a field of the current record, cut to n - 1 bytes. */
static int lee(int T, const char *c, char *v, int n)
{
    Tabla *t = &tab[T];
    int r = !*empresa ? ERR_NOABIERTA : t->cur >= t->nfil ? ERR_NOREG : col(t, c) < 0 ? ERR_CAMPO : 0;
    copia(v, r ? "" : val(t, t->cur, c), n);
    return r;
}

/* Insertion and editing go through REG; guarda stores it with a new id or over the current record. */
static void nuevo(Tabla *t)
{
    if (t->reg) {
        for (int j = 0; j < t->ncol; j++) free(t->reg[j]);
        free(t->reg);
    }
    t->reg = malloc((t->ncol + 1) * sizeof *t->reg);
    for (int j = 0; j < t->ncol; j++) t->reg[j] = dup(t->modo == 1 ? t->fil[t->cur][j] : "");
}

static int inserta(int T)
{
    if (!*empresa) return ERR_NOABIERTA;
    tab[T].modo = 2;
    nuevo(&tab[T]);
    return 0;
}

static int edita(int T)
{
    if (!*empresa) return ERR_NOABIERTA;
    if (fin(T)) return ERR_NOREG;
    tab[T].modo = 1;
    nuevo(&tab[T]);
    return 0;
}

static int setdato(int T, const char *c, const char *v)
{
    if (!tab[T].modo) return ERR_EDICION;
    if (col(&tab[T], c) < 0) return ERR_CAMPO;
    pon(&tab[T], REG, c, v);
    return 0;
}

static int guarda(int T)
{
    Tabla *t = &tab[T];
    int id = 0;
    if (!t->modo) return ERR_EDICION;
    if (t->codigo) {
        const char *c = val(t, REG, t->codigo);
        int k = busca(t, t->codigo, c);
        if (!*c) return ERR_CODIGO;
        if (k >= 0 && (t->modo == 2 || k != t->cur)) return ERR_DUPLICADO;
    }
    if (t->modo == 2) {
        for (int i = 0; i < t->nfil; i++)
            if (atoi(val(t, i, t->id)) > id) id = atoi(val(t, i, t->id));
        ponnum(t, REG, t->id, id + 1);
        t->fil = realloc(t->fil, (t->nfil + 1) * sizeof *t->fil);
        t->cur = t->nfil++;
    } else {
        for (int j = 0; j < t->ncol; j++) free(t->fil[t->cur][j]);
        free(t->fil[t->cur]);
    }
    t->fil[t->cur] = t->reg;
    t->reg = NULL;
    t->modo = 0;
    return escribe(t);
}

/* Puts in column c the id of the record whose code is codigo (0 for no code). */
static int ponid(int T, const char *c, int D, const char *codigo, int error)
{
    int i = busca(&tab[D], tab[D].codigo, codigo);
    if (*codigo && i < 0) return error;
    pon(&tab[T], REG, c, *codigo ? val(&tab[D], i, tab[D].id) : "0");
    return 0;
}

/* Classification ids: (kind - 1) * 6 + number, kinds 1 agent, 2 customer, 3 supplier, 4 warehouse, 5 product. */
static int buscavalor(int clasificacion, const char *codigo)
{
    for (int i = 0; i < tab[VAL].nfil; i++)
        if (atoi(val(&tab[VAL], i, "CIDCLASIFICACION")) == clasificacion && !strcmp(val(&tab[VAL], i, "CCODIGOVALORCLASIFICACION"), codigo))
            return i;
    return -1;
}

/* A movement's amounts, then its document's sums; a charge (concept CNATURALEZA 0) owes the change. */
static int recalcula(int m)
{
    Tabla *t = &tab[MOV], *d = &tab[DOC];
    int p = buscan(&tab[PRO], "CIDPRODUCTO", atoi(val(t, m, "CIDPRODUCTO"))), i = buscan(d, "CIDDOCUMENTO", atoi(val(t, m, "CIDDOCUMENTO")));
    int c = buscan(&tab[CON], "CIDCONCEPTODOCUMENTO", atoi(val(d, i, "CIDCONCEPTODOCUMENTO"))), r;
    double neto = num(t, m, "CUNIDADES") * num(t, m, "CPRECIO"), descuento = 0, antes = num(d, i, "CTOTAL"), sumas[3] = {0};
    char s[32];
    if (i < 0) return ERR_DOCUMENTO;
    for (int k = 1; k <= 5; k++) {
        snprintf(s, sizeof s, "CPORCENTAJEDESCUENTO%d", k);
        double porcentaje = num(t, m, s);
        snprintf(s, sizeof s, "CDESCUENTO%d", k);
        if (porcentaje) ponnum(t, m, s, neto * porcentaje / 100);
        descuento += num(t, m, s);
    }
    ponnum(t, m, "CNETO", neto);
    ponnum(t, m, "CIMPUESTO1", (neto - descuento) * num(&tab[PRO], p, "CIMPUESTO1") / 100);
    ponnum(t, m, "CTOTAL", neto - descuento + num(t, m, "CIMPUESTO1"));
    for (int k = 0; k < t->nfil; k++)
        if (!strcmp(val(t, k, "CIDDOCUMENTO"), val(t, m, "CIDDOCUMENTO"))) {
            sumas[0] += num(t, k, "CNETO");
            sumas[1] += num(t, k, "CIMPUESTO1");
            sumas[2] += num(t, k, "CTOTAL");
        }
    ponnum(d, i, "CNETO", sumas[0]);
    ponnum(d, i, "CIMPUESTO1", sumas[1]);
    ponnum(d, i, "CTOTAL", sumas[2]);
    if (!strcmp(val(&tab[CON], c, "CNATURALEZA"), "0")) ponnum(d, i, "CPENDIENTE", num(d, i, "CPENDIENTE") + sumas[2] - antes);
    return (r = escribe(t)) ? r : escribe(d);
}

static int altamov(int doc, int *id, int consecutivo, double unidades, double precio, double costo, const char *producto,
                   const char *almacen, const char *referencia, double descuento[5][2])
{
    Tabla *t = &tab[MOV];
    int d = buscan(&tab[DOC], "CIDDOCUMENTO", doc), p = busca(&tab[PRO], "CCODIGOPRODUCTO", producto);
    int a = busca(&tab[ALM], "CCODIGOALMACEN", almacen), c = buscan(&tab[CON], "CIDCONCEPTODOCUMENTO", atoi(val(&tab[DOC], d, "CIDCONCEPTODOCUMENTO")));
    int n = 0, r;
    char s[32];
    if (!*empresa) return ERR_NOABIERTA;
    if (d < 0) return ERR_DOCUMENTO;
    if (p < 0) return ERR_PRODUCTO;
    if (a < 0) return ERR_ALMACEN;
    for (int i = 0; i < t->nfil; i++) n += atoi(val(t, i, "CIDDOCUMENTO")) == doc;
    inserta(MOV);
    ponnum(t, REG, "CIDDOCUMENTO", doc);
    ponnum(t, REG, "CNUMEROMOVIMIENTO", consecutivo ? consecutivo : n + 1);
    pon(t, REG, "CIDPRODUCTO", val(&tab[PRO], p, "CIDPRODUCTO"));
    pon(t, REG, "CIDALMACEN", val(&tab[ALM], a, "CIDALMACEN"));
    ponnum(t, REG, "CUNIDADES", unidades);
    ponnum(t, REG, "CPRECIO", precio);
    ponnum(t, REG, "CCOSTOCAPTURADO", costo);
    pon(t, REG, "CREFERENCIA", referencia);
    pon(t, REG, "CFECHA", val(&tab[DOC], d, "CFECHA"));
    pon(t, REG, "CAFECTAEXISTENCIA", val(&tab[CON], c, "CAFECTAEXISTENCIA"));
    for (int k = 0; k < 5; k++) {
        snprintf(s, sizeof s, "CPORCENTAJEDESCUENTO%d", k + 1);
        ponnum(t, REG, s, descuento ? descuento[k][0] : 0);
        snprintf(s, sizeof s, "CDESCUENTO%d", k + 1);
        ponnum(t, REG, s, descuento ? descuento[k][1] : 0);
    }
    if ((r = guarda(MOV))) return r;
    *id = atoi(val(t, t->cur, "CIDMOVIMIENTO"));
    return recalcula(t->cur);
}

/* Stock to a date: units of the movements in the warehouse, entries (CAFECTAEXISTENCIA 1) less exits (2). */
static int existencia(const char *producto, const char *almacen, const char *anio, const char *mes, const char *dia, double *e)
{
    Tabla *t = &tab[MOV];
    int p = busca(&tab[PRO], "CCODIGOPRODUCTO", producto), a = busca(&tab[ALM], "CCODIGOALMACEN", almacen);
    int hasta = atoi(anio) * 10000 + atoi(mes) * 100 + atoi(dia);
    if (!*empresa) return ERR_NOABIERTA;
    if (p < 0) return ERR_PRODUCTO;
    if (a < 0) return ERR_ALMACEN;
    *e = 0;
    for (int i = 0; i < t->nfil; i++) {
        int afecta = atoi(val(t, i, "CAFECTAEXISTENCIA"));
        if (strcmp(val(t, i, "CIDPRODUCTO"), val(&tab[PRO], p, "CIDPRODUCTO")) || strcmp(val(t, i, "CIDALMACEN"), val(&tab[ALM], a, "CIDALMACEN"))
            || fecha(val(t, i, "CFECHA")) > hasta)
            continue;
        if (afecta == 1) *e += num(t, i, "CUNIDADES");
        if (afecta == 2) *e -= num(t, i, "CUNIDADES");
    }
    return 0;
}

/* General */
void fInicioSesionSDK(const char *aUsuario, const char *aContrasenia)
{
    copia(usuario, aUsuario, sizeof usuario);
    copia(contrasenia, aContrasenia, sizeof contrasenia);
}

/* The CONTPAQi user's log-in; both are checked by fSetNombrePAQ against usuarios.txt. */
void fInicioSesionSDKCONTPAQi(const char *aUsuario, const char *aContrasenia) { fInicioSesionSDK(aUsuario, aContrasenia); }

int fSetNombrePAQ(const char *aNombrePAQ)
{
    const char *datos = getenv("MGWSERVICIOS_DATOS");
    iniciado = 0;
    if (strcmp(aNombrePAQ, "CONTPAQ I COMERCIAL")) return ERR_PAQ;
    copia(raiz, datos ? datos : ".", sizeof raiz);
    carga(&tab[USR], raiz);
    for (int i = 0; i < tab[USR].nfil; i++)
        if (!strcmp(val(&tab[USR], i, "CUSUARIO"), usuario) && !strcmp(val(&tab[USR], i, "CCONTRASENIA"), contrasenia)) {
            iniciado = 1;
            return 0;
        }
    return ERR_LOGIN;
}

void fCierraEmpresa(void)
{
    for (int T = AGE; T < EMP; T++) libera(&tab[T]);
    *empresa = 0;
}

void fTerminaSDK(void)
{
    fCierraEmpresa();
    iniciado = 0;
}

void fError(int aNumError, char *aMensaje, int aLen)
{
    copia(aMensaje, aNumError >= 0 && aNumError < NERR ? errores[aNumError] : "Código de error desconocido", aLen);
}

/* Companies */
static int empresaActual(int *aId, char *aNombre, char *aDirectorio)
{
    Tabla *t = &tab[EMP];
    const char *ruta = val(t, t->cur, "CRUTADATOS");
    char s[1024];
    if (fin(EMP)) return ERR_FIN;
    snprintf(s, sizeof s, "%s%s%s", *ruta == '/' ? "" : raiz, *ruta == '/' ? "" : "/", ruta);
    *aId = atoi(val(t, t->cur, "CIDEMPRESA"));
    copia(aNombre, val(t, t->cur, "CNOMBREEMPRESA"), 61);
    copia(aDirectorio, s, 254);
    return 0;
}

int fPosPrimerEmpresa(int *aId, char *aNombre, char *aDirectorio)
{
    if (!iniciado) return ERR_SDK;
    carga(&tab[EMP], raiz);
    return empresaActual(aId, aNombre, aDirectorio);
}

int fPosSiguienteEmpresa(int *aId, char *aNombre, char *aDirectorio)
{
    if (!iniciado) return ERR_SDK;
    if (!fin(EMP)) tab[EMP].cur++;
    return empresaActual(aId, aNombre, aDirectorio);
}

int fAbreEmpresa(const char *aDirectorio)
{
    struct stat s;
    if (!iniciado) return ERR_SDK;
    if (stat(aDirectorio, &s) || !S_ISDIR(s.st_mode)) return ERR_EMPRESA;
    fCierraEmpresa();
    copia(empresa, aDirectorio, sizeof empresa);
    for (int T = AGE; T < EMP; T++) carga(&tab[T], empresa);
    return 0;
}

/* Agents */
int fBuscaIdAgente(int aId) { return buscaid(AGE, aId); }
int fPosPrimerAgente(void) { return primero(AGE); }
int fPosSiguienteAgente(void) { return siguiente(AGE); }
int fPosEOFAgente(void) { return fin(AGE); }
int fLeeDatoAgente(const char *aCampo, char *aValor, int aLen) { return lee(AGE, aCampo, aValor, aLen); }

/* Warehouses */
int fBuscaAlmacen(const char *aCodigo) { return buscacod(ALM, aCodigo); }
int fBuscaIdAlmacen(int aId) { return buscaid(ALM, aId); }
int fPosPrimerAlmacen(void) { return primero(ALM); }
int fPosSiguienteAlmacen(void) { return siguiente(ALM); }
int fPosEOFAlmacen(void) { return fin(ALM); }
int fLeeDatoAlmacen(const char *aCampo, char *aValor, int aLen) { return lee(ALM, aCampo, aValor, aLen); }

/* Customers and suppliers */
int fBuscaCteProv(const char *aCodigo) { return buscacod(CTE, aCodigo); }
int fBuscaIdCteProv(int aId) { return buscaid(CTE, aId); }
int fPosPrimerCteProv(void) { return primero(CTE); }
int fPosSiguienteCteProv(void) { return siguiente(CTE); }
int fPosEOFCteProv(void) { return fin(CTE); }
int fLeeDatoCteProv(const char *aCampo, char *aValor, int aLen) { return lee(CTE, aCampo, aValor, aLen); }
int fEditaCteProv(void) { return edita(CTE); }
int fInsertaCteProv(void) { return inserta(CTE); }
int fSetDatoCteProv(const char *aCampo, const char *aValor) { return setdato(CTE, aCampo, aValor); }
int fGuardaCteProv(void) { return guarda(CTE); }

int fLlenaRegistroCteProv(tClienteProveedor *c, int aEsAlta)
{
    Tabla *t = &tab[CTE];
    char s[32];
    int r;
    if (!t->modo) return ERR_EDICION;
    if (aEsAlta) pon(t, REG, "CCODIGOCLIENTE", c->aCodigoCliente);
    pon(t, REG, "CRAZONSOCIAL", c->aRazonSocial);
    pon(t, REG, "CFECHAALTA", c->aFechaAlta);
    pon(t, REG, "CRFC", c->aRFC);
    pon(t, REG, "CCURP", c->aCURP);
    pon(t, REG, "CDENCOMERCIAL", c->aDenComercial);
    pon(t, REG, "CREPLEGAL", c->aRepLegal);
    ponnum(t, REG, "CLISTAPRECIOCLIENTE", c->aListaPreciosCliente);
    ponnum(t, REG, "CDESCUENTOMOVTO", c->aDescuentoMovto);
    ponnum(t, REG, "CBANVENTACREDITO", c->aBanVentaCredito);
    ponnum(t, REG, "CTIPOCLIENTE", c->aTipoCliente);
    ponnum(t, REG, "CESTATUS", c->aEstatus);
    ponnum(t, REG, "CLIMITECREDITOCLIENTE", c->aLimiteCreditoCliente);
    ponnum(t, REG, "CDIASCREDITOCLIENTE", c->aDiasCreditoCliente);
    ponnum(t, REG, "CBANEXCEDERCREDITO", c->aBanExcederCredito);
    pon(t, REG, "CTEXTOEXTRA1", c->aTextoExtra1);
    pon(t, REG, "CTEXTOEXTRA2", c->aTextoExtra2);
    pon(t, REG, "CTEXTOEXTRA3", c->aTextoExtra3);
    if ((r = ponid(CTE, "CIDAGENTEVENTA", AGE, c->aCodigoAgenteVenta, ERR_AGENTE)) || (r = ponid(CTE, "CIDAGENTECOBRO", AGE, c->aCodigoAgenteCobro, ERR_AGENTE))
        || (r = ponid(CTE, "CIDALMACEN", ALM, c->aCodigoAlmacen, ERR_ALMACEN)))
        return r;
    for (int k = 0; k < 6; k++) {
        const char *codigo = c->aCodigoValorClasificacionCliente[k];
        int i = buscavalor(7 + k, codigo);
        if (*codigo && i < 0) return ERR_CLASIF;
        snprintf(s, sizeof s, "CIDVALORCLASIFCLIENTE%d", k + 1);
        pon(t, REG, s, *codigo ? val(&tab[VAL], i, "CIDVALORCLASIFICACION") : "0");
    }
    return 0;
}

int fAltaCteProv(int *aId, tClienteProveedor *c)
{
    int r = fInsertaCteProv();
    if (!r) r = fLlenaRegistroCteProv(c, 1);
    if (!r) r = fGuardaCteProv();
    if (!r) *aId = atoi(val(&tab[CTE], tab[CTE].cur, "CIDCLIENTEPROVEEDOR"));
    return r;
}

/* Balance to aFecha of the customer's documents with something pending; the overdue part and count apart. */
int fInformacionCliente(const char *aCodigo, int *aPermiteCredito, double *aLimiteCredito, int *aLimiteDoctosVencidos, int *aPermiteExcederCredito,
                        const char *aFecha, double *aSaldo, double *aSaldoPendiente, int *aDoctosVencidos)
{
    Tabla *c = &tab[CTE], *d = &tab[DOC];
    int i = busca(c, "CCODIGOCLIENTE", aCodigo), hoy = fecha(aFecha);
    if (!*empresa) return ERR_NOABIERTA;
    if (i < 0) return ERR_CTEPROV;
    if (hoy < 0) return ERR_FECHA;
    *aPermiteCredito = atoi(val(c, i, "CBANVENTACREDITO"));
    *aLimiteCredito = num(c, i, "CLIMITECREDITOCLIENTE");
    *aLimiteDoctosVencidos = atoi(val(c, i, "CLIMDOCTOS"));
    *aPermiteExcederCredito = atoi(val(c, i, "CBANEXCEDERCREDITO"));
    *aSaldo = *aSaldoPendiente = 0;
    *aDoctosVencidos = 0;
    for (int k = 0; k < d->nfil; k++) {
        double pendiente = num(d, k, "CPENDIENTE");
        int vence = fecha(val(d, k, "CFECHAVENCIMIENTO"));
        if (strcmp(val(d, k, "CIDCLIENTEPROVEEDOR"), val(c, i, "CIDCLIENTEPROVEEDOR")) || fecha(val(d, k, "CFECHA")) > hoy || pendiente <= 0) continue;
        *aSaldo += pendiente;
        if (vence >= 0 && vence < hoy) {
            *aSaldoPendiente += pendiente;
            ++*aDoctosVencidos;
        }
    }
    return 0;
}

/* Addresses: CIDCATALOGO is the owner's id, CTIPOCATALOGO 1 a customer or supplier. */
int fAltaDireccion(int *aId, tDireccion *a)
{
    Tabla *t = &tab[DIR];
    int c = busca(&tab[CTE], "CCODIGOCLIENTE", a->cCodCteProv), r;
    if (!*empresa) return ERR_NOABIERTA;
    if (c < 0) return ERR_CTEPROV;
    inserta(DIR);
    pon(t, REG, "CIDCATALOGO", val(&tab[CTE], c, "CIDCLIENTEPROVEEDOR"));
    ponnum(t, REG, "CTIPOCATALOGO", a->cTipoCatalogo);
    ponnum(t, REG, "CTIPODIRECCION", a->cTipoDireccion);
    pon(t, REG, "CNOMBRECALLE", a->cNombreCalle);
    pon(t, REG, "CNUMEROEXTERIOR", a->cNumeroExterior);
    pon(t, REG, "CNUMEROINTERIOR", a->cNumeroInterior);
    pon(t, REG, "CCOLONIA", a->cColonia);
    pon(t, REG, "CCODIGOPOSTAL", a->cCodigoPostal);
    pon(t, REG, "CTELEFONO1", a->cTelefono1);
    pon(t, REG, "CTELEFONO2", a->cTelefono2);
    pon(t, REG, "CTELEFONO3", a->cTelefono3);
    pon(t, REG, "CTELEFONO4", a->cTelefono4);
    pon(t, REG, "CEMAIL", a->cEmail);
    pon(t, REG, "CDIRECCIONWEB", a->cDireccionWeb);
    pon(t, REG, "CCIUDAD", a->cCiudad);
    pon(t, REG, "CESTADO", a->cEstado);
    pon(t, REG, "CPAIS", a->cPais);
    pon(t, REG, "CTEXTOEXTRA", a->cTextoExtra);
    if (!(r = guarda(DIR))) *aId = atoi(val(t, t->cur, "CIDDIRECCION"));
    return r;
}

int fBuscaDireccionCteProv(const char *aCodigo, unsigned char aTipoDireccion)
{
    Tabla *t = &tab[DIR];
    int c = busca(&tab[CTE], "CCODIGOCLIENTE", aCodigo);
    for (int i = 0; c >= 0 && i < t->nfil; i++)
        if (!strcmp(val(t, i, "CIDCATALOGO"), val(&tab[CTE], c, "CIDCLIENTEPROVEEDOR")) && atoi(val(t, i, "CTIPOCATALOGO")) == 1
            && atoi(val(t, i, "CTIPODIRECCION")) == aTipoDireccion)
            return posiciona(DIR, i);
    return posiciona(DIR, -1);
}

int fLeeDatoDireccion(const char *aCampo, char *aValor, int aLen) { return lee(DIR, aCampo, aValor, aLen); }

/* Concepts */
int fBuscaIdConceptoDocto(int aId) { return buscaid(CON, aId); }
int fPosPrimerConceptoDocto(void) { return primero(CON); }
int fPosSiguienteConceptoDocto(void) { return siguiente(CON); }
int fLeeDatoConceptoDocto(const char *aCampo, char *aValor, int aLen) { return lee(CON, aCampo, aValor, aLen); }

/* Documents */
int fPosPrimerDocumento(void) { return primero(DOC); }
int fPosSiguienteDocumento(void) { return siguiente(DOC); }
int fLeeDatoDocumento(const char *aCampo, char *aValor, int aLen) { return lee(DOC, aCampo, aValor, aLen); }
int fBuscaDocumento(int *aId) { return buscaid(DOC, *aId); }

/* The concept's default series and one past the highest folio of its documents in that series. */
int fSiguienteFolio(const char *aCodigoConcepto, char *aSerie, double *aFolio)
{
    Tabla *d = &tab[DOC];
    int c = busca(&tab[CON], "CCODIGOCONCEPTO", aCodigoConcepto);
    const char *serie = val(&tab[CON], c, "CSERIEPOROMISION"), *id = val(&tab[CON], c, "CIDCONCEPTODOCUMENTO");
    double folio = 0;
    if (!*empresa) return ERR_NOABIERTA;
    if (c < 0) return ERR_CONCEPTO;
    for (int i = 0; i < d->nfil; i++)
        if (!strcmp(val(d, i, "CIDCONCEPTODOCUMENTO"), id) && !strcmp(val(d, i, "CSERIEDO01"), serie) && num(d, i, "CFOLIO") > folio)
            folio = num(d, i, "CFOLIO");
    copia(aSerie, serie, 12);
    *aFolio = folio + 1;
    return 0;
}

/* aFecha is MM/dd/yyyy; the due date adds the customer's credit days. */
int fAltaDocumento(int *aId, tDocumento *a)
{
    Tabla *t = &tab[DOC];
    int c = busca(&tab[CON], "CCODIGOCONCEPTO", a->aCodConcepto), p = busca(&tab[CTE], "CCODIGOCLIENTE", a->aCodigoCteProv);
    int g = busca(&tab[AGE], "CCODIGOAGENTE", a->aCodigoAgente), m, d, y, r;
    const char *concepto = val(&tab[CON], c, "CIDCONCEPTODOCUMENTO");
    char s[64];
    if (!*empresa) return ERR_NOABIERTA;
    if (c < 0) return ERR_CONCEPTO;
    if (p < 0) return ERR_CTEPROV;
    if (*a->aCodigoAgente && g < 0) return ERR_AGENTE;
    if (sscanf(a->aFecha, "%d/%d/%d", &m, &d, &y) != 3) return ERR_FECHA;
    for (int i = 0; i < t->nfil; i++)
        if (!strcmp(val(t, i, "CIDCONCEPTODOCUMENTO"), concepto) && !strcmp(val(t, i, "CSERIEDO01"), a->aSerie) && num(t, i, "CFOLIO") == a->aFolio)
            return ERR_FOLIO;
    struct tm vence = {.tm_year = y - 1900, .tm_mon = m - 1, .tm_mday = d + atoi(val(&tab[CTE], p, "CDIASCREDITOCLIENTE")), .tm_hour = 12};
    mktime(&vence);
    inserta(DOC);
    pon(t, REG, "CIDCONCEPTODOCUMENTO", concepto);
    pon(t, REG, "CSERIEDO01", a->aSerie);
    ponnum(t, REG, "CFOLIO", a->aFolio);
    snprintf(s, sizeof s, "%d/%d/%d 00:00:00:000", m, d, y);
    pon(t, REG, "CFECHA", s);
    snprintf(s, sizeof s, "%d/%d/%d 00:00:00:000", vence.tm_mon + 1, vence.tm_mday, vence.tm_year + 1900);
    pon(t, REG, "CFECHAVENCIMIENTO", s);
    pon(t, REG, "CFECHAEXTRA", "12/30/1899 00:00:00:000");
    pon(t, REG, "CIDCLIENTEPROVEEDOR", val(&tab[CTE], p, "CIDCLIENTEPROVEEDOR"));
    pon(t, REG, "CRAZONSOCIAL", val(&tab[CTE], p, "CRAZONSOCIAL"));
    pon(t, REG, "CIDAGENTE", g < 0 ? "0" : val(&tab[AGE], g, "CIDAGENTE"));
    ponnum(t, REG, "CIDMONEDA", a->aNumMoneda);
    ponnum(t, REG, "CTIPOCAM01", a->aTipoCambio);
    ponnum(t, REG, "CSISTORIG", a->aSistemaOrigen);
    ponnum(t, REG, "CAFECTADO", a->aAfecta);
    pon(t, REG, "CREFEREN01", a->aReferencia);
    ponnum(t, REG, "CGASTO1", a->aGasto1);
    ponnum(t, REG, "CGASTO2", a->aGasto2);
    ponnum(t, REG, "CGASTO3", a->aGasto3);
    ponnum(t, REG, "CDESCUENTODOC1", a->aDescuentoDoc1);
    ponnum(t, REG, "CDESCUENTODOC2", a->aDescuentoDoc2);
    ponnum(t, REG, "CNETO", a->aImporte);
    ponnum(t, REG, "CIMPUESTO1", 0);
    ponnum(t, REG, "CTOTAL", a->aImporte);
    ponnum(t, REG, "CPENDIENTE", strcmp(val(&tab[CON], c, "CNATURALEZA"), "0") ? 0 : a->aImporte);
    if (!(r = guarda(DOC))) *aId = atoi(val(t, t->cur, "CIDDOCUMENTO"));
    return r;
}

/* A document in edition takes fSetDatoDocumento's values at once, until fDesbloqueaDocumento. */
int fEditarDocumento(void)
{
    if (!*empresa) return ERR_NOABIERTA;
    if (fin(DOC)) return ERR_NOREG;
    tab[DOC].modo = 1;
    return 0;
}

int fSetDatoDocumento(const char *aCampo, const char *aValor)
{
    if (tab[DOC].modo != 1) return ERR_EDICION;
    if (col(&tab[DOC], aCampo) < 0) return ERR_CAMPO;
    pon(&tab[DOC], tab[DOC].cur, aCampo, aValor);
    return escribe(&tab[DOC]);
}

int fDesbloqueaDocumento(void)
{
    tab[DOC].modo = 0;
    return 0;
}

/* Movements */
int fAltaMovimiento(int aIdDocumento, int *aId, tMovimiento *m)
{
    return altamov(aIdDocumento, aId, m->aConsecutivo, m->aUnidades, m->aPrecio, m->aCosto, m->aCodProdSer, m->aCodAlmacen, m->aReferencia, NULL);
}

int fAltaMovimientoCDesct(int aIdDocumento, int *aId, tMovimientoDesc *m)
{
    return altamov(aIdDocumento, aId, m->aConsecutivo, m->aUnidades, m->aPrecio, m->aCosto, m->aCodProdSer, m->aCodAlmacen, m->aReferencia, m->aDescuento);
}

int fBuscarIdMovimiento(int aId) { return buscaid(MOV, aId); }
int fEditarMovimiento(void) { return edita(MOV); }
int fSetDatoMovimiento(const char *aCampo, const char *aValor) { return setdato(MOV, aCampo, aValor); }

int fGuardaMovimiento(void)
{
    int r = guarda(MOV);
    return r ? r : recalcula(tab[MOV].cur);
}

/* Products and stock */
int fBuscaIdProducto(int aId) { return buscaid(PRO, aId); }
int fBuscaProducto(const char *aCodigo) { return buscacod(PRO, aCodigo); }
int fPosPrimerProducto(void) { return primero(PRO); }
int fPosSiguienteProducto(void) { return siguiente(PRO); }
int fPosBOFProducto(void) { return tab[PRO].cur == 0; }
int fPosEOFProducto(void) { return fin(PRO); }
int fLeeDatoProducto(const char *aCampo, char *aValor, int aLen) { return lee(PRO, aCampo, aValor, aLen); }

int fRegresaExistencia(const char *aProducto, const char *aAlmacen, const char *aAnio, const char *aMes, const char *aDia, double *aExistencia)
{
    return existencia(aProducto, aAlmacen, aAnio, aMes, aDia, aExistencia);
}

/* These products have no characteristics: with none given, the stock goes back as fRegresaExistencia's. */
int fRegresaExistenciaCaracteristicas(const char *aProducto, const char *aAlmacen, const char *aAnio, const char *aMes, const char *aDia,
                                      const char *aValor1, const char *aValor2, const char *aValor3, double *aExistencia)
{
    if ((aValor1 && *aValor1) || (aValor2 && *aValor2) || (aValor3 && *aValor3)) return ERR_CARACT;
    return existencia(aProducto, aAlmacen, aAnio, aMes, aDia, aExistencia);
}

/* Units */
int fBuscaUnidad(const char *aNombre) { return buscacod(UNI, aNombre); }
int fBuscaIdUnidad(int aId) { return buscaid(UNI, aId); }
int fPosPrimerUnidad(void) { return primero(UNI); }
int fPosSiguienteUnidad(void) { return siguiente(UNI); }
int fPosEOFUnidad(void) { return fin(UNI); }
int fLeeDatoUnidad(const char *aCampo, char *aValor, int aLen) { return lee(UNI, aCampo, aValor, aLen); }

/* Classification values */
int fBuscaValorClasif(int aClasificacionDe, int aNumClasificacion, const char *aCodigo)
{
    return posiciona(VAL, buscavalor((aClasificacionDe - 1) * 6 + aNumClasificacion, aCodigo));
}
int fBuscaIdValorClasif(int aId) { return buscaid(VAL, aId); }
int fPosPrimerValorClasif(void) { return primero(VAL); }
int fPosSiguienteValorClasif(void) { return siguiente(VAL); }
int fPosEOFValorClasif(void) { return fin(VAL); }
int fLeeDatoValorClasif(const char *aCampo, char *aValor, int aLen) { return lee(VAL, aCampo, aValor, aLen); }
