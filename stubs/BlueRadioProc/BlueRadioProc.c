/*
 * STAND-IN for the BlueRadios dongle driver (BlueRadioProc) and the devices around it.
 * It is not the real driver and uses no radio: it lets NorraVio.Shared run and be tested here.
 *
 * The devices in range are the environment variable BLUERADIO_DEVICES, read at each Scan and
 * Connect: scan lines "<12 hex digits of address>,<advertising data in hex>" separated by ';'.
 * One event thread, started by Open and ended by Close, delivers every callback in the order of
 * the calls that caused it, never on the caller's thread.
 *   Scan        each scan line to DeviceScanned, then ScanComplete (ScanCancel ends it early)
 *   Connect     Connect for an address in range; else, after the connection timeout, Disconnect
 *               with BR_DCEVT_CNNCT_FAILURE
 *   Disconnect  ends a running scan; while connected, Disconnect with BR_DCEVT_LOCAL
 *   Send        while connected, TransmitComplete, then the device echoes the bytes to Receive
 * Pairing, passkey, status and parameter callbacks are never raised.
 */
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#pragma pack(push, 1)
typedef struct { uint8_t Address[6]; char Passkey[7]; uint16_t Status; uint16_t Flags; } HConn;
typedef struct { char Version[32]; } BRInfo;
#pragma pack(pop)

typedef struct {
  void (*ErrorCritical)(uint16_t reason);
  void (*Connect)(HConn *h);
  void (*Disconnect)(HConn *h, uint16_t reason);
  void (*DevicePairRequest)(HConn *h, uint16_t flags, uint8_t *address);
  void (*DeviceUnpair)(HConn *h, uint16_t flags);
  void (*DevicePairFail)(HConn *h, uint16_t reason);
  void (*PasskeyRequest)(HConn *h);
  void (*PasskeyDisplay)(HConn *h, char *passkey);
  void (*Status)(HConn *h, uint16_t reason);
  void (*ConnParamUpdated)(HConn *h);
  uint8_t (*Receive)(uint8_t *buffer, uint32_t *len);
  void (*ScanComplete)(void);
  void (*DeviceScanned)(uint8_t *data, uint32_t len);
  void (*TransmitComplete)(uint8_t *data, uint32_t len);
} BRCallbacks;

enum { BR_CH_STS_NONE = 0x00, BR_CH_STS_DATA_MODE = 0x04, BR_CH_FLG_TYPE_BLE = 0x001 };
enum { BR_DCEVT_LOCAL = 0x00, BR_DCEVT_CNNCT_FAILURE = 0x0A };
enum { CALLBACKS_OFF = 0x02 };

typedef enum { EV_SCAN, EV_CONNECT, EV_CONNECT_FAIL, EV_DISCONNECT, EV_SEND } EventType;

typedef struct Event {
  EventType type;
  unsigned scan;          /* EV_SCAN: the scan it belongs to */
  uint8_t address[6];     /* EV_CONNECT, EV_CONNECT_FAIL */
  uint8_t *data;          /* EV_SCAN: the device list; EV_SEND: the bytes */
  uint32_t len;
  struct Event *next;
} Event;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t wake = PTHREAD_COND_INITIALIZER;
static pthread_t thread;
static int is_open, stopping, callbacks_off, scanning, connected;
static unsigned scan_id;
static uint16_t timeout_ms = 1000;
static Event *head, *tail;
static BRCallbacks cb;
static HConn conn;
static BRInfo info = { "1.0.0-standin" };

static char *devices(void) {
  const char *list = getenv("BLUERADIO_DEVICES");
  return strdup(list ? list : "");
}

/* Reads the 12 hex digits at the start of a scan line; 0 when they are not there. */
static int line_address(const char *line, uint8_t address[6]) {
  for (int i = 0; i < 6; i++) {
    unsigned byte;
    if (sscanf(line + 2 * i, "%2x", &byte) != 1) return 0;
    address[i] = (uint8_t)byte;
  }
  return 1;
}

static int in_range(const uint8_t address[6]) {
  char *list = devices(), *save = NULL;
  int found = 0;
  for (char *line = strtok_r(list, ";", &save); line && !found; line = strtok_r(NULL, ";", &save)) {
    uint8_t scanned[6];
    found = line_address(line, scanned) && memcmp(scanned, address, 6) == 0;
  }
  free(list);
  return found;
}

/* Call with the lock held. */
static void post(EventType type, const uint8_t *address, uint8_t *data, uint32_t len) {
  Event *ev = calloc(1, sizeof *ev);
  ev->type = type;
  ev->scan = scan_id;
  if (address) memcpy(ev->address, address, 6);
  ev->data = data;
  ev->len = len;
  if (tail) tail->next = ev; else head = ev;
  tail = ev;
  pthread_cond_broadcast(&wake);
}

static int delivering(void) {
  pthread_mutex_lock(&lock);
  int on = !callbacks_off && !stopping;
  pthread_mutex_unlock(&lock);
  return on;
}

static void deliver_scan(Event *ev) {
  char *save = NULL;
  for (char *line = strtok_r((char *)ev->data, ";", &save); line; line = strtok_r(NULL, ";", &save)) {
    pthread_mutex_lock(&lock);
    int current = ev->scan == scan_id;
    pthread_mutex_unlock(&lock);
    if (!current) return;
    if (*line && delivering()) cb.DeviceScanned((uint8_t *)line, (uint32_t)strlen(line));
  }
  pthread_mutex_lock(&lock);
  int complete = ev->scan == scan_id && scanning;
  if (complete) scanning = 0;
  pthread_mutex_unlock(&lock);
  if (complete && delivering()) cb.ScanComplete();
}

static void deliver(Event *ev) {
  switch (ev->type) {
  case EV_SCAN:
    deliver_scan(ev);
    break;
  case EV_CONNECT:
    memcpy(conn.Address, ev->address, 6);
    conn.Status = BR_CH_STS_DATA_MODE;
    conn.Flags = BR_CH_FLG_TYPE_BLE;
    if (delivering()) cb.Connect(&conn);
    break;
  case EV_CONNECT_FAIL:
    memcpy(conn.Address, ev->address, 6);
    conn.Status = BR_CH_STS_NONE;
    conn.Flags = BR_CH_FLG_TYPE_BLE;
    if (delivering()) cb.Disconnect(&conn, BR_DCEVT_CNNCT_FAILURE);
    break;
  case EV_DISCONNECT:
    conn.Status = BR_CH_STS_NONE;
    if (delivering()) cb.Disconnect(&conn, BR_DCEVT_LOCAL);
    break;
  case EV_SEND: {
    if (delivering()) cb.TransmitComplete(ev->data, ev->len);
    uint32_t len = ev->len;
    if (delivering()) cb.Receive(ev->data, &len);
    break;
  }
  }
}

/* Waits out the connection timeout; 0 when Close came first. Call with the lock held. */
static int wait_timeout(void) {
  struct timespec until;
  clock_gettime(CLOCK_REALTIME, &until);
  until.tv_sec += timeout_ms / 1000;
  until.tv_nsec += (long)(timeout_ms % 1000) * 1000000L;
  if (until.tv_nsec >= 1000000000L) { until.tv_sec++; until.tv_nsec -= 1000000000L; }
  while (!stopping && pthread_cond_timedwait(&wake, &lock, &until) != ETIMEDOUT) {}
  return !stopping;
}

static void *run(void *unused) {
  (void)unused;
  pthread_mutex_lock(&lock);
  while (!stopping) {
    if (!head) { pthread_cond_wait(&wake, &lock); continue; }
    Event *ev = head;
    head = ev->next;
    if (!head) tail = NULL;
    int due = ev->type != EV_CONNECT_FAIL || wait_timeout();
    pthread_mutex_unlock(&lock);
    if (due) deliver(ev);
    free(ev->data);
    free(ev);
    pthread_mutex_lock(&lock);
  }
  pthread_mutex_unlock(&lock);
  return NULL;
}

void BlueRadioProc_Close(void) {
  pthread_mutex_lock(&lock);
  if (!is_open) { pthread_mutex_unlock(&lock); return; }
  stopping = 1;
  is_open = 0;
  pthread_cond_broadcast(&wake);
  pthread_mutex_unlock(&lock);
  if (pthread_equal(thread, pthread_self())) pthread_detach(thread); else pthread_join(thread, NULL);
  pthread_mutex_lock(&lock);
  while (head) { Event *ev = head; head = ev->next; free(ev->data); free(ev); }
  tail = NULL;
  pthread_mutex_unlock(&lock);
}

void BlueRadioProc_Open(const char *serial, const BRCallbacks *callbacks) {
  (void)serial;
  BlueRadioProc_Close();
  pthread_mutex_lock(&lock);
  cb = *callbacks;
  stopping = callbacks_off = scanning = connected = 0;
  scan_id++;
  is_open = 1;
  pthread_create(&thread, NULL, run, NULL);
  pthread_mutex_unlock(&lock);
}

void BlueRadioProc_CallbacksFlags(uint16_t flags) {
  pthread_mutex_lock(&lock);
  callbacks_off = (flags & CALLBACKS_OFF) != 0;
  pthread_mutex_unlock(&lock);
}

uint8_t BlueRadioProc_IsReady(void) {
  pthread_mutex_lock(&lock);
  uint8_t ready = is_open ? 0x01 : 0x00;
  pthread_mutex_unlock(&lock);
  return ready;
}

void BlueRadioProc_ConnHandleTimeoutMs(uint16_t ms) {
  pthread_mutex_lock(&lock);
  timeout_ms = ms;
  pthread_mutex_unlock(&lock);
}

void BlueRadioProc_Scan(void) {
  pthread_mutex_lock(&lock);
  if (is_open) {
    scan_id++;
    scanning = 1;
    char *list = devices();
    post(EV_SCAN, NULL, (uint8_t *)list, (uint32_t)strlen(list));
  }
  pthread_mutex_unlock(&lock);
}

void BlueRadioProc_ScanCancel(void) {
  pthread_mutex_lock(&lock);
  scan_id++;
  scanning = 0;
  pthread_mutex_unlock(&lock);
}

uint8_t BlueRadioProc_ScanIsRunning(void) {
  pthread_mutex_lock(&lock);
  uint8_t running = scanning ? 0x01 : 0x00;
  pthread_mutex_unlock(&lock);
  return running;
}

void BlueRadioProc_Connect(const uint8_t *address) {
  int reachable = in_range(address);
  pthread_mutex_lock(&lock);
  if (is_open) {
    connected = reachable;
    post(reachable ? EV_CONNECT : EV_CONNECT_FAIL, address, NULL, 0);
  }
  pthread_mutex_unlock(&lock);
}

void BlueRadioProc_Disconnect(void) {
  pthread_mutex_lock(&lock);
  scan_id++;
  scanning = 0;
  if (is_open && connected) {
    connected = 0;
    post(EV_DISCONNECT, NULL, NULL, 0);
  }
  pthread_mutex_unlock(&lock);
}

void BlueRadioProc_Send(const uint8_t *data, uint32_t len) {
  pthread_mutex_lock(&lock);
  if (is_open && connected) {
    uint8_t *copy = malloc(len ? len : 1);
    memcpy(copy, data, len);
    post(EV_SEND, NULL, copy, len);
  }
  pthread_mutex_unlock(&lock);
}

BRInfo *BlueRadioProc_FirmwareVersion(void) {
  return &info;
}
