/* Stand-in for the headband's iOS plugin (a device's driver), linked into the app as "__Internal": the functions
 * that SDK B0003 and SDK B0001 call. It keeps the callbacks it is handed and answers through them from
 * a worker thread, from the headband recording that HEADBAND_RECORDING names (format: HeadbandRecording.cs).
 * The two SDK versions share some callbacks but read other formats: it answers in the format of the version
 * whose call it had last (B0003: "<tag>" then values, space separated; B0001: "<x>y>z>", one digit a channel).
 * Returned strings are malloc'd: the marshaller frees them. */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

typedef void (*callback)(const char *);

enum { B0001 = 1, B0003 = 3, MAX_DEVICES = 16, MAX_READINGS = 4096, MAX_JOBS = 256 };
enum job_kind { INIT, SCAN, CLEAR, CONNECT, DISCONNECT, EEG, UNPAIR };

typedef struct { char name[64], address[64], mcuid[64]; int found, paired; } device;
typedef struct { enum job_kind kind; int on, sdk; char arg[64]; } job;

static device devices[MAX_DEVICES];
static char *readings[MAX_READINGS];
static int device_count, reading_count, every = 100, next_reading;
static char streaming_address[64], loaded_path[1024], connected[64];
static int loaded, bluetooth, scanning, streaming, sdk = B0003;

static job jobs[MAX_JOBS];
static int job_head, job_tail;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t wake = PTHREAD_COND_INITIALIZER;
static pthread_once_t started = PTHREAD_ONCE_INIT;

/* SDK B0003 */
static callback ble_completed_init, ble_device_list, ble_switch_status, ble_connect_status, ble_not_connect_status;
static callback eeg_good_connection, eeg_battery;
/* SDK B0001 */
static callback record_list, completed_init, set_device, update_list, unset_device, switch_status;
static callback connect_status, not_connect_status, command_once_connected, battery_update, mcuid_cb;
static callback eeg_connection_status, eeg_color_code;
/* both */
static callback eeg_mental, eeg_acc, eeg_channels;

static void call(callback cb, const char *message) { if (cb) cb(message); }

/* (Re)reads the recording when HEADBAND_RECORDING names another file (then 1): a new recording starts with
 * Bluetooth on and its headbands not yet found. */
static int load(void)
{
	const char *path = getenv("HEADBAND_RECORDING");
	if (!path || (loaded && strcmp(path, loaded_path) == 0)) return 0;
	FILE *f = fopen(path, "r");
	if (!f) return 0;
	for (int i = 0; i < reading_count; i++) free(readings[i]);
	device_count = reading_count = next_reading = 0;
	every = 100;
	streaming_address[0] = 0;
	char line[1024];
	while (fgets(line, sizeof line, f)) {
		char *hash = strchr(line, '#');
		if (hash) *hash = 0;
		char *t[8], *rest;
		int n = 0;
		for (char *tok = strtok_r(line, " \t\r\n", &rest); tok && n < 8; tok = strtok_r(NULL, " \t\r\n", &rest)) t[n++] = tok;
		if (n == 0) continue;
		if (!strcmp(t[0], "device") && n >= 4 && device_count < MAX_DEVICES) {
			device *d = &devices[device_count++];
			memset(d, 0, sizeof *d);
			snprintf(d->name, sizeof d->name, "%s", t[1]);
			snprintf(d->address, sizeof d->address, "%s", t[2]);
			snprintf(d->mcuid, sizeof d->mcuid, "%s", t[3]);
		} else if (!strcmp(t[0], "every") && n >= 2) every = atoi(t[1]);
		else if (!strcmp(t[0], "readings") && n >= 2) snprintf(streaming_address, sizeof streaming_address, "%s", t[1]);
		else if (reading_count < MAX_READINGS) {
			char joined[1024] = "";
			for (int i = 0; i < n; i++) { if (i) strcat(joined, " "); strncat(joined, t[i], 100); }
			readings[reading_count++] = strdup(joined);
		}
	}
	fclose(f);
	snprintf(loaded_path, sizeof loaded_path, "%s", path);
	loaded = bluetooth = 1;
	return 1;
}

static device *find(const char *address)
{
	for (int i = 0; i < device_count; i++) if (!strcmp(devices[i].address, address) || !strcmp(devices[i].name, address)) return &devices[i];
	return NULL;
}

/* "name|address" for each device with the flag, comma separated */
static void list(char *out, size_t size, int paired)
{
	out[0] = 0;
	for (int i = 0; i < device_count; i++) {
		if (paired ? !devices[i].paired : !devices[i].found) continue;
		if (out[0]) strncat(out, ",", size - strlen(out) - 1);
		char one[160];
		snprintf(one, sizeof one, "%s|%s", devices[i].name, devices[i].address);
		strncat(out, one, size - strlen(out) - 1);
	}
}

static void scan(int on)
{
	scanning = on && bluetooth;
	if (!scanning) return;
	for (int i = 0; i < device_count; i++) {
		if (devices[i].found) continue;
		devices[i].found = 1;
		char message[1100];
		if (sdk == B0003) {
			snprintf(message, sizeof message, "<device>%s|%s", devices[i].name, devices[i].address);
			call(ble_device_list, message);
		} else {
			list(message, sizeof message, 0);
			call(update_list, message);
		}
	}
}

static void not_connected(const char *address)
{
	call(sdk == B0003 ? ble_not_connect_status : not_connect_status, address);
}

static void disconnect(void)
{
	streaming = 0;
	if (!connected[0]) return;
	char address[64];
	snprintf(address, sizeof address, "%s", connected);
	connected[0] = 0;
	if (sdk == B0001) call(unset_device, address);
	not_connected(address);
}

/* Only the headband whose readings the recording holds answers, after the link's handshake (100 ms). */
static void connect_to(const char *address)
{
	usleep(100 * 1000);
	device *d = find(address);
	if (!bluetooth || !d || strcmp(streaming_address, d->address)) { not_connected(address); return; }
	snprintf(connected, sizeof connected, "%s", d->address);
	d->paired = 1;
	next_reading = 0;
	if (sdk == B0003) {
		char message[128];
		snprintf(message, sizeof message, "<connected>%s", connected);
		call(ble_connect_status, message);
		return;
	}
	call(set_device, connected);
	call(connect_status, connected);
	call(command_once_connected, connected);
	call(mcuid_cb, d->mcuid);
}

static void send_reading(char *reading)
{
	char copy[1024], message[1100] = "", *v[8], *rest;
	int n = 0;
	snprintf(copy, sizeof copy, "%s", reading);
	for (char *tok = strtok_r(copy, " ", &rest); tok && n < 8; tok = strtok_r(NULL, " ", &rest)) v[n++] = tok;
	const char *kind = v[0];
	if (!strcmp(kind, "disconnect")) { streaming = 0; char a[64]; snprintf(a, sizeof a, "%s", connected); connected[0] = 0; not_connected(a); return; }
	if (!strcmp(kind, "bluetooth")) {
		bluetooth = n > 1 && !strcmp(v[1], "on");
		if (!bluetooth) { streaming = 0; connected[0] = 0; }
		call(sdk == B0003 ? ble_switch_status : switch_status, n > 1 ? v[1] : "off");
		return;
	}
	if (sdk == B0003) {
		const char *values = reading + strlen(kind) + (n > 1);
		if (!strcmp(kind, "contact")) { call(eeg_good_connection, values); return; }
		snprintf(message, sizeof message, "<%s>%s", kind, values);
		if (!strcmp(kind, "mental")) call(eeg_mental, message);
		else if (!strcmp(kind, "acc")) call(eeg_acc, message);
		else if (!strcmp(kind, "channels")) call(eeg_channels, message);
		else if (!strcmp(kind, "battery")) call(eeg_battery, message);
		return;
	}
	if (!strcmp(kind, "contact")) call(eeg_connection_status, n > 1 ? v[1] : "false");
	else if (!strcmp(kind, "battery")) call(battery_update, n > 1 ? v[1] : "");
	else if (!strcmp(kind, "channels")) { for (int i = 1; i < n; i++) strcat(message, v[i]); call(eeg_channels, message); }
	else {
		int count = !strcmp(kind, "mental") ? 2 : n - 1;
		strcat(message, "<");
		for (int i = 1; i <= count && i < n; i++) { strcat(message, v[i]); strcat(message, ">"); }
		call(!strcmp(kind, "mental") ? eeg_mental : eeg_acc, message);
	}
}

static void run(job *j)
{
	sdk = j->sdk;
	if (load()) scan(scanning);
	switch (j->kind) {
	case INIT:
		if (!loaded) return;
		call(sdk == B0003 ? ble_switch_status : switch_status, bluetooth ? "on" : "off");
		call(sdk == B0003 ? ble_completed_init : completed_init, "done");
		break;
	case SCAN: /* a scan switched on starts afresh: it reports the headbands in range again */
		scanning = j->on;
		if (!j->on) break;
		/* fall through */
	case CLEAR: for (int i = 0; i < device_count; i++) devices[i].found = 0; scan(scanning); break;
	case CONNECT: connect_to(j->arg); break;
	case DISCONNECT: disconnect(); break;
	case EEG: streaming = j->on && connected[0]; break;
	case UNPAIR: {
		device *d = find(j->arg);
		if (d) d->paired = 0;
		char message[1100];
		list(message, sizeof message, 1);
		call(record_list, message);
		break;
	}
	}
}

static void *worker(void *unused)
{
	pthread_mutex_lock(&lock);
	for (;;) {
		if (job_head == job_tail) {
			if (!streaming) { pthread_cond_wait(&wake, &lock); continue; }
			struct timespec until;
			clock_gettime(CLOCK_REALTIME, &until);
			until.tv_nsec += (long)every * 1000000L;
			until.tv_sec += until.tv_nsec / 1000000000L;
			until.tv_nsec %= 1000000000L;
			if (pthread_cond_timedwait(&wake, &lock, &until) == 0) continue;
			pthread_mutex_unlock(&lock);
			if (next_reading < reading_count) send_reading(readings[next_reading++]);
			else streaming = 0;
			pthread_mutex_lock(&lock);
			continue;
		}
		job j = jobs[job_head];
		job_head = (job_head + 1) % MAX_JOBS;
		pthread_mutex_unlock(&lock);
		run(&j);
		pthread_mutex_lock(&lock);
	}
	return unused;
}

static void start_worker(void)
{
	pthread_t thread;
	pthread_create(&thread, NULL, worker, NULL);
	pthread_detach(thread);
}

static void post(enum job_kind kind, int on, const char *arg, int version)
{
	pthread_once(&started, start_worker);
	pthread_mutex_lock(&lock);
	job *j = &jobs[job_tail];
	j->kind = kind;
	j->on = on;
	j->sdk = version;
	snprintf(j->arg, sizeof j->arg, "%s", arg ? arg : "");
	job_tail = (job_tail + 1) % MAX_JOBS;
	pthread_cond_signal(&wake);
	pthread_mutex_unlock(&lock);
}

static char *mcuid_of(const char *address)
{
	load();
	device *d = find(address);
	return strdup(d ? d->mcuid : "");
}

/* SDK B0003 */
void Initialized(void) { post(INIT, 1, NULL, B0003); }
void ConnectDevice(const char *address, int type) { post(CONNECT, 1, address, B0003); }
void DisconnectDevice(const char *address, int type) { post(DISCONNECT, 0, address, B0003); }
void ClearDeviceList(void) { post(CLEAR, 0, NULL, B0003); }
void StartScanDevice(void) { post(SCAN, 1, NULL, B0003); }
void StopScanDevice(void) { post(SCAN, 0, NULL, B0003); }
void BLE_completedBTInit(callback cb) { ble_completed_init = cb; }
void BLE_SetDeviceList(callback cb) { ble_device_list = cb; }
void BLE_bluetoothSwitchStatus(callback cb) { ble_switch_status = cb; }
void BLE_SetDeviceConnectStatus(callback cb) { ble_connect_status = cb; }
void BLE_SetDeviceNotConnectStatus(callback cb) { ble_not_connect_status = cb; }
char *getMCUID(const char *address) { return mcuid_of(address); }
void startStopEEG(int start) { post(EEG, start, NULL, B0003); }
void FNFL_EEG_GetGoodConnectionCheck(callback cb) { eeg_good_connection = cb; }
void FNFL_EEG_GetBatteryLevelUpdate(callback cb) { eeg_battery = cb; }

/* SDK B0001 */
void _iOSBluetoothLEInitialize(int asCentral, int asPeripheral) { post(INIT, 1, NULL, B0001); }
void connectBLE(const char *address) { post(CONNECT, 1, address, B0001); }
void disconnectBLE(void) { post(DISCONNECT, 0, NULL, B0001); }
void unpairDevice(const char *name) { post(UNPAIR, 0, name, B0001); }
void scanOn(int on) { post(SCAN, on, NULL, B0001); }
void nfl_EEGData(const char *setting) { post(EEG, setting && !strcmp(setting, "true"), NULL, B0001); }
void FCBC_deviceRecordListDisplay(callback cb) { record_list = cb; }
void FCBC_completedBTInit(callback cb) { completed_init = cb; }
void FCBC_SetBluetoothDevice(callback cb) { set_device = cb; }
void FCBC_updateDeviceList(callback cb) { update_list = cb; }
void FCBC_UnsetBluetoothDevice(callback cb) { unset_device = cb; }
void FCBC_bluetoothSwitchStatus(callback cb) { switch_status = cb; }
void FCBC_SetBluetoothDeviceConnectStatus(callback cb) { connect_status = cb; }
void FCBC_SetBluetoothDeviceNotConnectStatus(callback cb) { not_connect_status = cb; }
void FCBC_sendCommandOnceConnected(callback cb) { command_once_connected = cb; }
void FNFL_batteryLevelUpdate(callback cb) { battery_update = cb; }
void FNFL_EEG_grabSenzeBandMCUID(callback cb) { mcuid_cb = cb; }
void FNFL_EEG_GetConnectionStatus(callback cb) { eeg_connection_status = cb; }
void FNFL_EEG_ChangeColorCode(callback cb) { eeg_color_code = cb; }

/* both */
char *getVersion(void) { return strdup("1.0"); }
void FNFL_EEG_GetMentalStateData(callback cb) { eeg_mental = cb; }
void FNFL_EEG_GetAccXYZ(callback cb) { eeg_acc = cb; }
void FNFL_EEG_GetChannelStatus(callback cb) { eeg_channels = cb; }
