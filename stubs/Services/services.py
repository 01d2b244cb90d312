#!/usr/bin/env python3
"""Stand-in for the outside billing and messaging services TELVILIO calls (not the real services):
Midtrans Snap + Core API status, the BNI VA billing gateway (billing-gateway.example), the Mandiri QRIS
service behind ClientService, the WhatsApp gateway (IpWhatsApp), WA-Blast and the utility app's Telegram
and e-mail relays. Billing answers unpaid: only a test's own call to /_test/... marks something paid.
Messages are kept in memory (and appended to --log as JSON lines) for tests to read back.

  python3 services.py [--port 8091] [--https-port 443 --cert C --key K] [--log FILE]

Routes (matched on the end of the path, so a base URL may carry a prefix):
  POST /snap/v1/transactions   GET /v2/{orderId}/status                       (Midtrans, Basic auth)
  POST /api/billing            POST /api/billing/cancel                       (BNI billing gateway)
  POST /qris/generate          POST /qris/inquiry     POST /qris/cancel       (Mandiri QRIS)
  POST /whatsapp/send          (WA gateway, Authorization key)
  POST /api/send-message       (WA-Blast, Authorization token, form phone/message)
  POST /telegram/sendtomember  POST /email/send                              (utility app)
Test control:
  GET  /_test/health | /_test/messages[?channel=&to=] | /_test/midtrans | /_test/bni | /_test/qris
  DELETE /_test/messages
  POST /_test/midtrans/{orderId}/{paid|expired|pending} -> the status body (= Midtrans notification body)
  POST /_test/qris/{referenceNo}/{paid|pending}          -> body for /api/global/payment/mandiri-qris/completed
"""
import argparse, base64, hashlib, json, random, re, ssl, threading, time, uuid
from datetime import datetime, timedelta, timezone
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

LOCK = threading.Lock()
MESSAGES, SNAP, MIDTRANS_MARK, BNI, QRIS = [], {}, {}, {}, {}
LOG_FILE = None
MIDTRANS_STATES = {'pending': ('201', 'pending'), 'paid': ('200', 'settlement'), 'expired': ('202', 'expire')}
QRIS_STATES = {'pending': ('03', 'Pending'), 'paid': ('00', 'Success'), 'cancel': ('05', 'Canceled')}


def now(fmt='%Y-%m-%d %H:%M:%S'):
    return datetime.now(timezone.utc).strftime(fmt)


def field(d, *names):
    """Case-insensitive lookup: the program sends PascalCase (PostAsJsonAsync) or snake_case."""
    if not isinstance(d, dict):
        return None
    low = {k.lower(): v for k, v in d.items()}
    for n in names:
        v = low.get(n.lower())
        if v is not None:
            return v
    return None


def keep(channel, handler, body, **values):
    msg = dict(channel=channel, time=now('%Y-%m-%dT%H:%M:%SZ'), path=handler.path,
               authorization=handler.headers.get('Authorization'), body=body, **values)
    with LOCK:
        MESSAGES.append(msg)
        if LOG_FILE:
            with open(LOG_FILE, 'a', encoding='utf-8') as f:
                f.write(json.dumps(msg, ensure_ascii=False) + '\n')
    return msg


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'  # answers Expect: 100-continue, which .NET sends with a POST

    def log_message(self, fmt, *args):
        print('%s %s' % (self.address_string(), fmt % args), flush=True)

    def read_body(self):
        if 'chunked' in (self.headers.get('Transfer-Encoding') or '').lower():  # PostAsJsonAsync sends chunked
            data = b''
            while True:
                size = int(self.rfile.readline().split(b';')[0].strip() or b'0', 16)
                if size == 0:
                    while self.rfile.readline() not in (b'\r\n', b'\n', b''):
                        pass
                    break
                data += self.rfile.read(size)
                self.rfile.readline()
        else:
            data = self.rfile.read(int(self.headers.get('Content-Length') or 0))
        text = data.decode('utf-8-sig', 'replace')
        if not text.strip():
            return {}
        if text.lstrip()[:1] in '{[':
            try:
                return json.loads(text)
            except ValueError:
                return {'_raw': text}
        return {k: v[0] for k, v in parse_qs(text, keep_blank_values=True).items()}

    def send(self, status, obj):
        data = json.dumps(obj, ensure_ascii=False).encode('utf-8')
        self.send_response(status)
        self.send_header('Content-Type', 'application/json; charset=utf-8')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def route(self, method):
        url = urlsplit(self.path)
        path = re.sub('/+', '/', url.path).rstrip('/') or '/'
        query = {k: v[0] for k, v in parse_qs(url.query).items()}
        body = self.read_body() if method in ('POST', 'PUT') else {}
        for m, pattern, fn in ROUTES:
            match = re.search(pattern + '$', path)
            if m == method and match:
                status, obj = fn(self, body, query, *match.groups())
                return self.send(status, obj)
        self.send(404, {'message': 'Tidak ada route %s %s di stand-in' % (method, path)})

    def do_GET(self):
        self.route('GET')

    def do_POST(self):
        self.route('POST')

    def do_DELETE(self):
        self.route('DELETE')


# ---------------- Midtrans ----------------
def midtrans_key(h):
    auth = h.headers.get('Authorization') or ''
    if not auth.startswith('Basic '):
        return None
    try:
        return base64.b64decode(auth[6:]).decode('utf-8').split(':')[0]
    except ValueError:
        return None


def midtrans_status(order_id, server_key):
    with LOCK:
        if order_id not in SNAP:
            return None
        trx = SNAP[order_id]
        code, state = MIDTRANS_STATES[MIDTRANS_MARK.get(order_id, 'pending')]
    gross = '%.2f' % float(trx['gross_amount'])
    created = trx['transaction_time']
    expiry = datetime.strptime(created, '%Y-%m-%d %H:%M:%S') + timedelta(days=1)
    key = server_key if server_key is not None else trx['server_key']
    return {'status_code': code, 'status_message': 'Success, transaction is found',
            'transaction_id': trx['transaction_id'],
            'order_id': order_id, 'merchant_id': 'STANDIN', 'gross_amount': gross, 'currency': 'IDR',
            'payment_type': 'bank_transfer', 'transaction_time': created,
            'expiry_time': expiry.strftime('%Y-%m-%d %H:%M:%S'),
            'transaction_status': state, 'fraud_status': 'accept',
            'signature_key': hashlib.sha512((order_id + code + gross + key).encode()).hexdigest()}


def snap_create(h, body, q):
    key = midtrans_key(h)
    if key is None:
        return 401, {'error_messages': ['Access denied due to unauthorized transaction, please check client or server key']}
    td = field(body, 'transaction_details')
    errors = [] if isinstance(td, dict) else ['transaction_details is required']
    if not errors:
        errors = ['transaction_details.%s is required' % n for n in ('order_id', 'gross_amount') if field(td, n) in (None, '')]
    if errors:
        return 400, {'error_messages': errors}
    order_id, token = str(field(td, 'order_id')), str(uuid.uuid4())
    with LOCK:
        SNAP[order_id] = {'order_id': order_id, 'gross_amount': field(td, 'gross_amount'), 'token': token,
                          'server_key': key, 'transaction_id': str(uuid.uuid4()), 'transaction_time': now(), 'request': body}
    return 201, {'token': token, 'redirect_url': 'http://%s/snap/v2/vtweb/%s' % (h.headers.get('Host'), token)}


def snap_status(h, body, q, order_id):
    key = midtrans_key(h)
    if key is None:
        return 401, {'status_code': '401', 'status_message': 'Access denied, please check client or server key'}
    status = midtrans_status(order_id, key)
    if status is None:
        return 404, {'status_code': '404', 'status_message': "Transaction doesn't exist.", 'id': str(uuid.uuid4())}
    return 200, status


def test_midtrans_mark(h, body, q, order_id, state):
    with LOCK:
        MIDTRANS_MARK[order_id] = state
    status = midtrans_status(order_id, None)
    return (200, status) if status else (404, {'message': 'order_id tidak ditemukan'})


def test_midtrans(h, body, q):
    with LOCK:
        return 200, {'transactions': list(SNAP.values()), 'marks': dict(MIDTRANS_MARK)}


# ---------------- BNI billing gateway ----------------
def bni_billing(h, body, q):
    missing = [n for n in ('member_code', 'trx_id', 'trx_amount', 'virtual_account') if field(body, n) in (None, '')]
    if missing:
        return 200, {'status': '001', 'message': 'Incomplete/invalid Parameter(s): ' + ', '.join(missing)}
    data = {'trx_id': field(body, 'trx_id'), 'virtual_account': field(body, 'virtual_account')}
    with LOCK:
        BNI[data['trx_id']] = dict(body, status='unpaid')
    return 200, {'status': '000', 'message': 'Success', 'data': data, 'decrypt': data}


def bni_cancel(h, body, q):
    trx_id = field(body, 'trx_id')
    with LOCK:
        if trx_id not in BNI:
            return 200, {'status': '101', 'message': 'Billing not found.'}
        BNI[trx_id]['status'] = 'cancelled'
    return 200, {'status': '000', 'message': 'Success', 'decrypt': {'trx_id': trx_id, 'virtual_account': field(body, 'virtual_account')}}


def test_bni(h, body, q):
    with LOCK:
        return 200, list(BNI.values())


# ---------------- Mandiri QRIS ----------------
def qris_view(ref, code, message):
    trx = QRIS[ref]
    status, desc = QRIS_STATES[trx['state']]
    return {'responseCode': code, 'responseMessage': message, 'originalReferenceNo': ref,
            'originalPartnerReferenceNo': trx['partnerReferenceNo'], 'serviceCode': code[3:5],
            'latestTransactionStatus': status, 'transactionStatusDesc': desc, 'amount': trx['amount']}


def qris_generate(h, body, q):
    amount = field(body, 'Amount') or {}
    if field(amount, 'Value') in (None, '') or not field(body, 'PartnerReferenceNo'):
        return 400, {'responseCode': '4004702', 'responseMessage': 'Invalid Mandatory Field Amount/PartnerReferenceNo'}
    ref = '%d%06d' % (int(time.time()), random.randint(0, 999999))
    trx = {'referenceNo': ref, 'partnerReferenceNo': field(body, 'PartnerReferenceNo'), 'state': 'pending',
           'amount': {'value': '%.2f' % float(field(amount, 'Value')), 'currency': field(amount, 'Currency') or 'IDR'},
           'paketProgramBeliID': field(body, 'PaketProgramBeliID'), 'memberID': field(body, 'MemberID'), 'request': body}
    trx['qrContent'] = 'STANDIN-QRIS|%s|%s' % (ref, trx['amount']['value'])
    with LOCK:
        QRIS[ref] = trx
    return 200, {'responseCode': '2004700', 'responseMessage': 'Successful', 'referenceNo': ref,
                 'partnerReferenceNo': trx['partnerReferenceNo'], 'qrContent': trx['qrContent']}


def qris_inquiry(h, body, q):
    ref = field(body, 'OriginalReferenceNo')
    with LOCK:
        if ref not in QRIS:
            return 404, {'responseCode': '4045101', 'responseMessage': 'Transaction Not Found'}
        return 200, qris_view(ref, '2005100', 'Successful')


def qris_cancel(h, body, q):
    ref = field(body, 'OriginalReferenceNo')
    with LOCK:
        if ref not in QRIS:
            return 404, {'responseCode': '4047701', 'responseMessage': 'Transaction Not Found'}
        QRIS[ref]['state'] = 'cancel'
        return 200, dict(qris_view(ref, '2007700', 'Successful'), cancelTime=now('%Y-%m-%dT%H:%M:%S+00:00'))


def test_qris_mark(h, body, q, ref, state):
    with LOCK:
        if ref not in QRIS:
            return 404, {'message': 'referenceNo tidak ditemukan'}
        QRIS[ref]['state'] = state
        return 200, {'PaketProgramBeliID': QRIS[ref]['paketProgramBeliID'], 'MemberID': QRIS[ref]['memberID']}


def test_qris(h, body, q):
    with LOCK:
        return 200, list(QRIS.values())


# ---------------- Messages ----------------
def whatsapp(h, body, q):
    if not h.headers.get('Authorization'):
        return 401, {'status': False, 'message': 'Authorization key tidak ada'}
    keep('whatsapp', h, body, to=field(body, 'To'), message=field(body, 'Message'))
    return 200, {'status': True, 'message': 'Pesan diterima'}


def wablas(h, body, q):
    if not h.headers.get('Authorization'):
        return 401, {'status': False, 'message': 'token invalid'}
    msg = keep('wablas', h, body, to=field(body, 'phone'), message=field(body, 'message'))
    return 200, {'status': True, 'message': 'Message is pending and waiting to be processed',
                 'data': {'messages': [{'id': str(uuid.uuid4()), 'phone': msg['to'], 'message': msg['message'], 'status': 'pending'}]}}


def telegram(h, body, q):
    keep('telegram', h, body, to=field(body, 'MemberKode'), message=field(body, 'Message'), token=field(body, 'Token'))
    return 200, {'StatusCode': 200, 'Message': 'Success'}


def email(h, body, q):
    keep('email', h, body, to=field(body, 'To'), subject=field(body, 'Subject'), message=field(body, 'Body'),
         member_kode=field(body, 'MemberKode'))
    return 200, {'StatusCode': 200, 'Message': 'Success'}


def test_messages(h, body, q):
    with LOCK:
        return 200, [m for m in MESSAGES if all(str(m.get(k)) == v for k, v in q.items())]


def test_clear(h, body, q):
    with LOCK:
        MESSAGES.clear()
    return 200, {'message': 'Success'}


ROUTES = [
    ('POST', r'/snap/v1/transactions', snap_create),
    ('GET', r'/v2/([^/]+)/status', snap_status),
    ('POST', r'/api/billing', bni_billing),
    ('POST', r'/api/billing/cancel', bni_cancel),
    ('POST', r'/qris/generate', qris_generate),
    ('POST', r'/qris/inquiry', qris_inquiry),
    ('POST', r'/qris/cancel', qris_cancel),
    ('POST', r'/whatsapp/send', whatsapp),
    ('POST', r'/api/send-message', wablas),
    ('POST', r'/telegram/sendtomember', telegram),
    ('POST', r'/email/send', email),
    ('GET', r'^/_test/health', lambda h, b, q: (200, {'status': 'ok'})),
    ('GET', r'^/_test/messages', test_messages),
    ('DELETE', r'^/_test/messages', test_clear),
    ('GET', r'^/_test/midtrans', test_midtrans),
    ('POST', r'^/_test/midtrans/([^/]+)/(paid|expired|pending)', test_midtrans_mark),
    ('GET', r'^/_test/bni', test_bni),
    ('GET', r'^/_test/qris', test_qris),
    ('POST', r'^/_test/qris/([^/]+)/(paid|pending)', test_qris_mark),
]


def main():
    global LOG_FILE
    p = argparse.ArgumentParser()
    p.add_argument('--host', default='127.0.0.1')
    p.add_argument('--port', type=int, default=8091)
    p.add_argument('--https-port', type=int)
    p.add_argument('--cert')
    p.add_argument('--key')
    p.add_argument('--log')
    a = p.parse_args()
    LOG_FILE = a.log
    servers = [ThreadingHTTPServer((a.host, a.port), Handler)]
    if a.https_port:
        tls = ThreadingHTTPServer((a.host, a.https_port), Handler)
        ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        ctx.load_cert_chain(a.cert, a.key)
        tls.socket = ctx.wrap_socket(tls.socket, server_side=True)
        servers.append(tls)
    for s in servers[1:]:
        threading.Thread(target=s.serve_forever, daemon=True).start()
    print('stubs/Services listening on %s' % ', '.join('%s:%d' % s.server_address for s in servers), flush=True)
    servers[0].serve_forever()


if __name__ == '__main__':
    main()
