-- MariaDB schema of the tables the back-end jobs use, in their plainest working form.
-- Load into the quatefendb database (connection string "quatefendb").

CREATE TABLE IF NOT EXISTS user_master (
    user_master_id BIGINT AUTO_INCREMENT PRIMARY KEY,
    loginid VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS keysdata (
    keys_id BIGINT AUTO_INCREMENT PRIMARY KEY,
    email VARCHAR(255),
    status VARCHAR(32)
);

CREATE TABLE IF NOT EXISTS r_retail_users_keys (
    keys_id BIGINT,
    user_master_id BIGINT
);

CREATE TABLE IF NOT EXISTS domains (
    domain_id BIGINT AUTO_INCREMENT PRIMARY KEY,
    user_master_id BIGINT
);

CREATE TABLE IF NOT EXISTS r_domain_keys (
    keys_id BIGINT,
    domain_id BIGINT
);

CREATE TABLE IF NOT EXISTS quatefen_audits (
    quatefen_audits_id BIGINT AUTO_INCREMENT PRIMARY KEY,
    user_master_id BIGINT,
    loggedinuser VARCHAR(1024),
    owneridentity VARCHAR(1024),
    corporate_id BIGINT,
    action VARCHAR(1024),
    agent VARCHAR(1024),
    recipients VARCHAR(1024),
    securedobject VARCHAR(1024),
    details VARCHAR(1024),
    oldvalue VARCHAR(1024),
    newvalue VARCHAR(1024),
    affectedidentity VARCHAR(1024),
    datetime DATETIME
);

CREATE TABLE IF NOT EXISTS sot_data (
    keys_id BIGINT,
    key_version INT
);
