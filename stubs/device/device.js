// Stand-in for one camera-tether device, so that the program can be tried and tested on this
// machine. Its card is a folder: each file is a photo, at the card path "/" + its path under it.
//   HTTP on port 80: the device's service (info, camera, network, configuration, photos).
//   socket.io on port 8080: camera_add on connect, file_added for each new photo.
//   UDP on port 41234: each datagram takes a picture (the newest photo copied under the next number).
// Usage: node device.js [--host 127.0.0.1] [--card DIR] [--password PWD] [--model NAME]
//                       [--ssid NAME] [--capacity BYTES]
'use strict';
const fs = require('fs');
const os = require('os');
const path = require('path');
const http = require('http');
const dgram = require('dgram');
const socketio = require('socket.io');

const options = { host: '127.0.0.1', card: path.join(os.tmpdir(), 'device-card'), password: '', model: 'Canon EOS 5D Mark IV', ssid: 'QuadaVel-Stand-In', capacity: 32 * 1024 * 1024 * 1024 };
for (let i = 2; i + 1 < process.argv.length; i += 2) {
  options[process.argv[i].replace(/^--/, '')] = process.argv[i + 1];
}
options.card = path.resolve(options.card);
fs.mkdirSync(options.card, { recursive: true });

// The camera configuration, held in memory: each setting is {value, choices} under its name.
const config = {
  main: {
    capturesettings: {
      aperture: { value: '5.6', choices: ['2.8', '4', '5.6', '8', '11'] },
      shutterspeed: { value: '1/125', choices: ['1/60', '1/125', '1/250', '1/500'] },
    },
    imgsettings: {
      iso: { value: '100', choices: ['100', '200', '400', '800'] },
      imageformat: { value: 'Large Fine JPEG', choices: ['Large Fine JPEG', 'RAW', 'RAW + Large Fine JPEG'] },
      whitebalance: { value: 'Auto', choices: ['Auto', 'Daylight', 'Cloudy', 'Tungsten'] },
    },
  },
};

function findSetting(tree, name) {
  for (const key of Object.keys(tree)) {
    const child = tree[key];
    if (typeof child !== 'object' || Array.isArray(child)) continue;
    if (key === name) return child;
    const found = findSetting(child, name);
    if (found) return found;
  }
  return null;
}

// The photos on the card, as {cardPath, file, size, mtime}.
function photos(dir = options.card) {
  let list = [];
  for (const entry of fs.readdirSync(dir, { withFileTypes: true })) {
    const file = path.join(dir, entry.name);
    if (entry.isDirectory()) {
      list = list.concat(photos(file));
    } else {
      const stat = fs.statSync(file);
      list.push({ cardPath: '/' + path.relative(options.card, file).split(path.sep).join('/'), file, size: stat.size, mtime: stat.mtimeMs });
    }
  }
  return list;
}

// The card file for an escaped card path, or null when the photo is not on the card.
function cardFile(escaped) {
  const file = path.join(options.card, decodeURIComponent(escaped));
  if (!file.startsWith(options.card) || !fs.existsSync(file) || !fs.statSync(file).isFile()) return null;
  return file;
}

function send(res, status, body) {
  res.writeHead(status, { 'Content-Type': 'application/json' });
  res.end(JSON.stringify(body));
}

const server = http.createServer((req, res) => {
  if (options.password && req.headers.pwd !== options.password) return send(res, 401, { error: 'wrong password' });
  const route = req.method + ' ' + req.url.split('?')[0];
  let match;
  if (route === 'GET /info') {
    const used = photos().reduce((sum, p) => sum + p.size, 0);
    return send(res, 200, { used: used / Number(options.capacity) });
  }
  if (route === 'GET /camera') return send(res, 200, { model: options.model });
  if (route === 'GET /network') return send(res, 200, { ssid: options.ssid });
  if (route === 'GET /tethertimerstatus') return send(res, 200, { status: true });
  if (route === 'GET /subconfig') return send(res, 200, config);
  if (route === 'GET /newimages') return send(res, 200, photos().map((p) => p.cardPath));
  if (route === 'POST /restartservice') return send(res, 200, { success: true });
  if ((match = /^POST \/(browsemode|wifi)\/(.+)$/.exec(route))) return send(res, 200, { [match[1]]: match[2] });
  if ((match = /^GET \/(exif|image)\/(.+)$/.exec(route))) {
    const file = cardFile(match[2]);
    if (!file) return send(res, 404, { error: 'not on the card' });
    if (match[1] === 'exif') return send(res, 200, { path: decodeURIComponent(match[2]), size: fs.statSync(file).size });
    res.writeHead(200, { 'Content-Type': 'application/octet-stream' });
    return fs.createReadStream(file).pipe(res);
  }
  if (route === 'PUT /setconfigvalue') {
    let body = '';
    req.on('data', (chunk) => { body += chunk; });
    req.on('end', () => {
      let request;
      try { request = JSON.parse(body); } catch (e) { return send(res, 400, { error: 'bad body' }); }
      const setting = findSetting(config, request.name);
      if (!setting || !setting.choices.includes(request.value)) return send(res, 400, { error: 'not a choice' });
      setting.value = request.value;
      return send(res, 200, { name: request.name, value: setting.value });
    });
    return;
  }
  send(res, 404, { error: 'no such call' });
});
server.listen(80, options.host);

const ioServer = http.createServer();
const io = socketio(ioServer, { serveClient: false });
ioServer.listen(8080, options.host);
io.on('connection', (socket) => {
  socket.emit('camera_add');
  socket.on('keep_connection', () => {});
});

// Takes a picture: the newest photo is copied under the next free number.
function takePicture() {
  const newest = photos().sort((a, b) => b.mtime - a.mtime)[0];
  if (!newest) return;
  const ext = path.extname(newest.file);
  const stem = newest.file.slice(0, newest.file.length - ext.length);
  const digits = /(\d*)$/.exec(stem)[1];
  const prefix = stem.slice(0, stem.length - digits.length);
  let number = digits ? Number(digits) : 0;
  let file;
  do {
    number++;
    file = prefix + String(number).padStart(digits.length, '0') + ext;
  } while (fs.existsSync(file));
  fs.copyFileSync(newest.file, file);
  io.emit('file_added', '/' + path.relative(options.card, file).split(path.sep).join('/'));
}

// The program sends to the broadcast address of the device's network, so the stand-in listens
// there as well as on its own address.
for (const address of [options.host, options.host.replace(/\.\d+$/, '.255')]) {
  const udp = dgram.createSocket('udp4');
  udp.on('message', takePicture);
  udp.on('error', (err) => console.error('udp ' + address + ': ' + err.message));
  udp.bind(41234, address);
}
console.log('device stand-in on ' + options.host + ', card ' + options.card);
